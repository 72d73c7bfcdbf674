/*
 * Checks how the program starts. A normal start publishes limits, defaults and current values into
 * page 6 and then sets the lock byte at 0xFB. An override delta wider than one byte survives into
 * page 9, and command 106 applies it back. A reported platform issue or missing core ratios make
 * the program exit. Each test edits xtu.state before Start, so the program reads the edited state.
 */
using System;
using Xunit;

namespace ConsoleCPUOC_Background.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_PublishesLimitsDefaultsAndCurrentValues_ThenReleasesTheLock()
        {
            using (var run = new ProgramRun())
            {
                run.Start();

                byte[] page6 = run.Page(6);
                Assert.Equal(58, page6[224]);
                Assert.Equal(4, page6[225]);
                Assert.Equal(2200, BitConverter.ToInt16(page6, 228));
                Assert.Equal(55, BitConverter.ToInt16(page6, 110));
                Assert.Equal(115, BitConverter.ToInt16(page6, 112));
                Assert.Equal(160, BitConverter.ToInt32(page6, 119));
                Assert.Equal(54, page6[135]);
                Assert.Equal(55, BitConverter.ToInt32(page6, 33));
                Assert.Equal(1.35f, BitConverter.ToSingle(page6, 65));
                Assert.Equal(8, page6[29]);
                Assert.Equal(16, page6[30]);
                // Byte 0xFA stays 0 on this compatible platform, while the incompatible-platform
                // test expects 1.
                Assert.Equal(0, page6[0xFA]);
                Assert.Equal(1, page6[0xFB]);
                Assert.Contains("CPUOC_BG, LoadingDataFromXTU", run.OutLog());
                Assert.Contains("Core ratio max=58, min=4", run.OutLog());
                // Not exiting within a second shows that the program stays up waiting for
                // commands.
                Assert.False(run.HasExitedWithin(1), "the program should stay running");
            }
        }

        [Fact]
        public void Start_KeepsBothBytesOfACurrentOverrideDelta_And106AppliesItBack()
        {
            using (var run = new ProgramRun())
            {
                // 1.35 V less 1.0 V is 350 thousandths, more than one byte holds.
                run.ChangeState("control", 145, 2, "1.0");

                run.Start();
                // Page 9 offset 214 holds the delta as a 16-bit value. If only the low byte were
                // kept, 350 would read back as 94, since 350 - 256 = 94.
                Assert.Equal(350, BitConverter.ToInt16(run.Page(9), 214));

                run.Run("cpuoc_bg_106", "CPUOC_BG, 106 Done.");
                Assert.Equal(1.0m, run.Active(145));
            }
        }

        [Fact]
        public void IncompatiblePlatform_EndsTheProgramAndWritesTheMessage()
        {
            using (var run = new ProgramRun())
            {
                run.AddStateLine("issue|Virtualization based security");

                run.Start();

                Assert.True(run.HasExitedWithin(10));
                Assert.Equal(1, run.Page(6)[0xFA]);
                Assert.Equal(1, run.Page(6)[0xFB]);
                // On Unix this backslash path is not rooted, so Path.Combine places a file with
                // that literal name inside the run folder.
                string message = System.IO.File.ReadAllText(System.IO.Path.Combine(run.Folder, @"C:\ComboKey\XTU.log"));
                Assert.Contains("incompatible OS feature", message);
                Assert.Contains("Virtualization based security", message);
            }
        }

        [Fact]
        public void NoCoreRatios_EndsTheProgramWithoutPublishing()
        {
            using (var run = new ProgramRun())
            {
                // With field 5 of control 29 emptied, the program must log that it cannot get the
                // core ratio and exit, leaving byte 224 and the lock byte at 0.
                run.ChangeState("control", 29, 5, "");

                run.Start();

                Assert.True(run.HasExitedWithin(10));
                Assert.Contains("CPUOC_BG, cannot get core ratio, closing...", run.OutLog());
                Assert.Equal(0, run.Page(6)[224]);
                Assert.Equal(0, run.Page(6)[0xFB]);
            }
        }
    }
}
