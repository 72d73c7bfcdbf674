/*
 * Checks that commands 104 and 105 start and stop the per-second updates that copy monitor values
 * into page 6 of dchu.bin. Each test starts a fresh ProgramRun, sends commands through the event
 * log and polls page 6 until the expected bytes appear. The second test shows that without a
 * running cc40 process the values stop changing after the first tick.
 */
using System;
using System.Threading;
using Xunit;

namespace ConsoleCPUOC_Background.Tests
{
    public class PerSecondTests
    {
        /// <summary>
        /// Voltage reads an eight-byte double at offset 13 of page 6, and MemoryFrequency reads a
        /// four-byte int at offset 23. Both reread the file on every call, so WaitFor sees fresh
        /// values.
        /// </summary>
        static double Voltage(ProgramRun run) => BitConverter.ToDouble(run.Page(6), 13);
        static int MemoryFrequency(ProgramRun run) => BitConverter.ToInt32(run.Page(6), 23);

        [Fact]
        public void Commands104And105_StartAndStopThePerSecondInformation()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                run.StartControlPanel();

                run.Send("cpuoc_bg_104");

                // Byte 0xFE of page 6 is 1 while the per-second information runs and returns to 0
                // after 105.
                Assert.True(ProgramRun.WaitFor(() => run.Page(6)[0xFE] == 1));
                Assert.True(ProgramRun.WaitFor(() => Voltage(run) == 1.05 && MemoryFrequency(run) == 4800));
                Assert.Equal(65, run.Page(6)[22]);
                run.SetMonitor(2768240644, "1.2");
                run.SetMonitor(17, "5200");
                Assert.True(ProgramRun.WaitFor(() => Voltage(run) == 1.2 && MemoryFrequency(run) == 5200));

                run.Send("cpuoc_bg_105");

                Assert.True(ProgramRun.WaitFor(() => run.Page(6)[0xFE] == 0));
                // The pauses before and after the monitor changes span several ticks, so unchanged
                // values show that publishing stopped.
                Thread.Sleep(1500);
                run.SetMonitor(2768240644, "1.3");
                run.SetMonitor(17, "5600");
                Thread.Sleep(2500);
                Assert.Equal(1.2, Voltage(run));
                Assert.Equal(5200, MemoryFrequency(run));
            }
        }

        [Fact]
        public void Command104_WithoutTheControlPanel_StopsAfterOneTick()
        {
            using (var run = new ProgramRun())
            {
                run.Start();

                run.Send("cpuoc_bg_104");

                Assert.True(ProgramRun.WaitFor(() => MemoryFrequency(run) == 4800));
                run.SetMonitor(17, "5200");
                // Three seconds spans several ticks, yet the frequency stays 4800 even though the
                // flag at 0xFE is still 1.
                Thread.Sleep(3000);
                Assert.Equal(4800, MemoryFrequency(run));
                Assert.Equal(1, run.Page(6)[0xFE]);
            }
        }
    }
}
