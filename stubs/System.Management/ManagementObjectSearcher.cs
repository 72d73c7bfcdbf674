// Stand-in for WMI, which Mono does not have (its System.Management throws
// NotImplementedException). It answers "SELECT ... FROM Class" from wmi.state in the folder the
// program runs in: each "[Class]" line starts an instance, and each "Name:Type=Value" line under
// it is a property of that .NET type (String, UInt16, UInt32, UInt64, ...); see the README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string FileName = "wmi.state";
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// This stub drops the scope argument, unlike System.Management, which queries the WMI
        /// namespace that the scope names.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) : this(queryString) { }

        /// <summary>
        /// Returns every instance of the class named after FROM.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // This stub reads only the class after FROM and ignores any WHERE clause, so every
            // instance of the class comes back; WMI filters the instances by WHERE.
            Match from = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!from.Success)
                throw new ManagementException("Invalid query");
            string className = from.Groups[1].Value;
            var found = new List<ManagementObject>();
            string path = Path.Combine(Environment.CurrentDirectory, FileName);
            if (!File.Exists(path))
                return new ManagementObjectCollection(found);
            ManagementObject current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    current = string.Equals(line.Trim('[', ']'), className, StringComparison.OrdinalIgnoreCase) ? new ManagementObject() : null;
                    if (current != null)
                        found.Add(current);
                }
                else if (current != null && line.Contains("=") && !line.StartsWith("#"))
                {
                    int eq = line.IndexOf('=');
                    string[] nameType = line.Substring(0, eq).Split(':');
                    Type type = Type.GetType("System." + nameType[1].Trim(), true);
                    current.Properties[nameType[0].Trim()] = Convert.ChangeType(line.Substring(eq + 1).Trim(), type, CultureInfo.InvariantCulture);
                }
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!Properties.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found");
                return value;
            }
        }

        public void Dispose() { }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }
}
