// Stand-in for Intel's tuning SDK and the tuning service behind it (a host that commands the
// CPU, which this machine does not have). Its state is the plain-text file xtu.state in the
// folder the program runs in; see the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Intel.Overclocking.SDK
{
    /// <summary>
    /// Reads and writes xtu.state. Each line is "kind|field|field...": control, monitor, info or
    /// issue; lines starting with # are comments.
    /// </summary>
    internal static class StateFile
    {
        public const string FileName = "xtu.state";

        public static string FilePath
        {
            get { return Path.Combine(Environment.CurrentDirectory, FileName); }
        }

        public static List<string[]> Read(string kind)
        {
            var rows = new List<string[]>();
            if (!File.Exists(FilePath))
                return rows;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] fields = line.Split('|');
                if (fields[0].Trim() == kind)
                    rows.Add(fields.Skip(1).Select(f => f.Trim()).ToArray());
            }
            return rows;
        }

        public static decimal Number(string text)
        {
            return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static string Text(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rewrites the active value of each listed control, leaving every other line as it is.
        /// </summary>
        public static void WriteActiveValues(IDictionary<uint, decimal> active)
        {
            string[] lines = File.ReadAllLines(FilePath);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split('|');
                uint id;
                if (fields[0].Trim() == "control" && fields.Length > 3 && uint.TryParse(fields[1].Trim(), out id) && active.ContainsKey(id))
                {
                    fields[3] = Text(active[id]);
                    lines[i] = string.Join("|", fields);
                }
            }
            File.WriteAllLines(FilePath, lines);
        }
    }
}
