/*
 * Runs the program under mono in a new temporary folder seeded from the build's sample folder,
 * with Mono's local event-log store moved into that folder. Tests reach the program only through
 * files: commands go in as PowerBiosServerLog entries, and results come back as OutLog text, bytes
 * in dchu.bin and pipe-separated fields in xtu.state. The order is to construct, call Start before
 * sending commands, then Dispose, which kills the processes and deletes the folder. Test
 * parallelization is off because the event-log location lives in a process-wide environment
 * variable.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsoleCPUOC_Background.Tests
{
    /// <summary>
    /// Runs the built program under Mono in a temporary folder that holds the stand-ins' sample
    /// state, with its own event logs, and reads and changes that state.
    /// </summary>
    sealed class ProgramRun : IDisposable
    {
        static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A fresh GUID for each run keeps the state and logs of different runs apart.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "cpuoc-test-" + Guid.NewGuid().ToString("N"));
        Process program;
        Process controlPanel;

        public ProgramRun()
        {
            Directory.CreateDirectory(Folder);
            foreach (string file in Directory.GetFiles(Path.Combine(BaseDirectory, "sample")))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            // The variable must be set before CreateEventSource so that both sources are
            // registered in this run's own store.
            UseEventLogs();
            EventLog.CreateEventSource("PowerBIOSServer_Out", "OutLog");
            EventLog.CreateEventSource("PowerBiosServerSource", "PowerBiosServerLog");
        }

        string EventLogFolder => Path.Combine(Folder, "eventlog");

        void UseEventLogs()
        {
            // The environment variable is process-wide, so each method that touches EventLog sets
            // it again for the current run.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogFolder);
        }

        /// <summary>
        /// Starts the program and waits until it releases the lock at page 6 offset 0xFB or ends.
        /// </summary>
        public void Start()
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BaseDirectory, "ConsoleCPUOC_Background.exe") + "\"")
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
            };
            // The child process gets the same store, so it reads the entries written by Send and
            // writes OutLog where OutLog reads.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
            program = Process.Start(info);
            // The wait also ends if the program exits early, so failed-start tests don't sit
            // through the full 30 seconds.
            Assert.True(WaitFor(() => Page(6)[0xFB] == 1 || program.HasExited), "the program did not finish its start");
        }

        public bool HasExitedWithin(int seconds)
        {
            return program.WaitForExit(seconds * 1000);
        }

        /// <summary>
        /// Keeps a process named cc40 running, as the control panel is.
        /// </summary>
        public void StartControlPanel()
        {
            string copy = Path.Combine(Folder, "cc40");
            // Copying /bin/sleep under the name cc40 gives a process with that name, which sleeps
            // 600 seconds or until Dispose kills it.
            File.Copy("/bin/sleep", copy);
            controlPanel = Process.Start(new ProcessStartInfo(copy, "600") { UseShellExecute = false });
        }

        /// <summary>
        /// Writes an entry into PowerBiosServerLog as the control panel does.
        /// </summary>
        public void Send(string message)
        {
            UseEventLogs();
            using (var log = new EventLog("PowerBiosServerLog", ".", "PowerBiosServerSource"))
                log.WriteEntry(message);
        }

        /// <summary>
        /// Sends a command and waits until the program logs that it is done.
        /// </summary>
        public void Run(string command, string doneText)
        {
            // Counting matches before sending lets a done text that earlier commands already
            // logged be awaited again. The wait lasts up to 60 seconds.
            int before = CountInOutLog(doneText);
            Send(command);
            Assert.True(WaitFor(() => CountInOutLog(doneText) > before, 60), command + " did not log " + doneText);
        }

        public string OutLog()
        {
            string folder = Path.Combine(EventLogFolder, "OutLog");
            // All .log files in the OutLog folder are joined with newlines. ReadShared lets files
            // the program still holds open be read.
            return string.Join("\n", Directory.GetFiles(folder, "*.log").Select(ReadShared));
        }

        int CountInOutLog(string text)
        {
            string log = OutLog();
            int count = 0;
            // Each search resumes one character past the last match, so overlapping matches count;
            // "aa" in "aaa" counts 2.
            for (int i = log.IndexOf(text, StringComparison.Ordinal); i >= 0; i = log.IndexOf(text, i + 1, StringComparison.Ordinal))
                count++;
            return count;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                try
                {
                    // An IOException from a file mid-write counts as not yet, and the condition is
                    // retried every 100 ms. After the deadline, one final check decides the
                    // result.
                    if (condition())
                        return true;
                }
                catch (IOException) { }
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// One app-settings page of the InsydeDCHU stand-in's state.
        /// </summary>
        public byte[] Page(int page)
        {
            // Page n is the 256 bytes starting at n*256, so page 6 spans bytes 1536 to 1791. A
            // short file yields a shorter array.
            byte[] state = File.ReadAllBytes(Path.Combine(Folder, "dchu.bin"));
            return state.Skip(page * 256).Take(256).ToArray();
        }

        public void WritePage(int page, int offset, params byte[] bytes)
        {
            // The file is opened without truncating and shared for read and write, so the running
            // program can keep it open. Bytes are overwritten in place at page*256+offset.
            using (var state = new FileStream(Path.Combine(Folder, "dchu.bin"), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                state.Seek(page * 256 + offset, SeekOrigin.Begin);
                state.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The active value of a control as the tuning stand-in last applied it.
        /// </summary>
        public decimal Active(uint id)
        {
            // Lines take the form kind|id|..., and field 3 of a control line holds its active
            // value. First throws if no line matches.
            string[] fields = StateLine("control", id);
            return decimal.Parse(fields[3], CultureInfo.InvariantCulture);
        }

        public void SetActive(uint id, decimal value)
        {
            ChangeState("control", id, 3, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetMonitor(uint id, string value)
        {
            // Monitor lines keep their value in field 2.
            ChangeState("monitor", id, 2, value);
        }

        public void AddStateLine(string line)
        {
            File.AppendAllText(Path.Combine(Folder, "xtu.state"), line + "\n");
        }

        public void RemoveControl(uint id)
        {
            string path = Path.Combine(Folder, "xtu.state");
            // The trailing bar in the prefix stops id 1 from also removing the lines for 14 or
            // 145.
            File.WriteAllLines(path, File.ReadAllLines(path).Where(l => !l.StartsWith("control|" + id + "|", StringComparison.Ordinal)));
        }

        string[] StateLine(string kind, uint id)
        {
            return File.ReadAllLines(Path.Combine(Folder, "xtu.state")).Select(l => l.Split('|'))
                .First(f => f[0] == kind && f[1] == id.ToString(CultureInfo.InvariantCulture));
        }

        public void ChangeState(string kind, uint id, int field, string value)
        {
            string path = Path.Combine(Folder, "xtu.state");
            string[] lines = File.ReadAllLines(path).Select(l =>
            {
                string[] f = l.Split('|');
                if (f[0] != kind || f[1] != id.ToString(CultureInfo.InvariantCulture))
                    return l;
                // Every matching line is changed, and all other lines pass through unchanged. A
                // field index beyond the line's field count throws IndexOutOfRangeException.
                f[field] = value;
                return string.Join("|", f);
            }).ToArray();
            File.WriteAllLines(path, lines);
        }

        static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public void Dispose()
        {
            // A process stays null if Start or StartControlPanel was never called. Killing and
            // awaiting each process before the delete frees the folder for removal.
            foreach (Process process in new[] { program, controlPanel })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Directory.Delete(Folder, true);
        }
    }
}
