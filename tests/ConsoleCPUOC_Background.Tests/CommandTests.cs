/*
 * Drives the background program end to end through ProgramRun. Each test starts a run, writes
 * bytes into settings pages or sets controls' active values, and sends an event-log command. It
 * then waits for that command's "Done." log line and checks tuning controls' active values or page
 * bytes. SetActive and RemoveControl are called before Start and WritePage after it. Several
 * commands can run in one run, and Command107 relies on values left by the command before.
 */
using System;
using Xunit;

namespace ConsoleCPUOC_Background.Tests
{
    public class CommandTests
    {
        [Fact]
        public void Command106_AppliesTheSavedSettings()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                // Each saved offset maps to one control after the command: 33 to 48, 41 (a float)
                // to 66, 37 to 47, 49 to 102, 53 to 29, 77 to 4500. Page 9 byte 0 holding -30
                // yields -0.03 on control 164, that is, thousandths.
                run.WritePage(6, 33, BitConverter.GetBytes(45));
                run.WritePage(6, 41, BitConverter.GetBytes(56f));
                run.WritePage(6, 37, BitConverter.GetBytes(100));
                // Byte 74 at 0 lets control 102 take the value from offset 49. Command108 sets it
                // to 1 for the other case.
                run.WritePage(6, 74, 0);
                run.WritePage(6, 49, BitConverter.GetBytes(140));
                run.WritePage(6, 53, 50);
                run.WritePage(6, 77, 38);
                run.WritePage(9, 0, BitConverter.GetBytes(-30));

                run.Run("cpuoc_bg_106", "CPUOC_BG, 106 Done.");

                Assert.Equal(45m, run.Active(48));
                Assert.Equal(56m, run.Active(66));
                Assert.Equal(100m, run.Active(47));
                Assert.Equal(140m, run.Active(102));
                Assert.Equal(50m, run.Active(29));
                Assert.Equal(38m, run.Active(4500));
                Assert.Equal(1.35m, run.Active(140));
                // Every other core's override is P1 less its saved delta (50 thousandths).
                for (uint id = 141; id <= 149; id++)
                    Assert.Equal(1.3m, run.Active(id));
                Assert.Equal(-0.03m, run.Active(164));
                // Controls 83 and 81 are not written by this test, so their expected values come
                // from the run's starting state.
                Assert.Equal(-20m, run.Active(83));
                Assert.Equal(0m, run.Active(81));
            }
        }

        [Fact]
        public void Command108_AppliesTheSavedSettings_WithVrAuto()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                run.WritePage(6, 74, 1);
                run.WritePage(6, 54, 51);

                run.Run("cpuoc_bg_108", "CPUOC_BG, 108 Done.");

                // With byte 74 at 1 (VR auto), control 102 takes 4294967294 instead of a saved
                // value, and byte 54 feeds control 30.
                Assert.Equal(4294967294m, run.Active(102));
                Assert.Equal(51m, run.Active(30));
            }
        }

        [Fact]
        public void Command107_FollowsThePowerModeAndTheSavedFlag()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                run.WritePage(6, 33, BitConverter.GetBytes(45));
                run.WritePage(6, 53, 50);

                // Performance mode with saved settings: the saved settings.
                run.WritePage(1, 1, 2);
                // Byte 32 of page 6 is the saved flag named in the test. The three phases reuse
                // one run, so each phase sees the controls as the phase before left them.
                run.WritePage(6, 32, 1);
                run.Run("cpuoc_bg_107", "CPUOC_BG, 107 Done.");
                Assert.Equal(45m, run.Active(48));
                Assert.Equal(50m, run.Active(29));

                // Any other mode: the controls' defaults, power limits untouched.
                run.WritePage(1, 1, 0);
                run.Run("cpuoc_bg_107", "CPUOC_BG, 107 Done.");
                // Control 48 keeps 45 from the first phase, which shows the power limits were not
                // reset in this mode.
                Assert.Equal(54m, run.Active(29));
                Assert.Equal(160m, run.Active(102));
                Assert.Equal(45m, run.Active(48));

                // Performance mode without saved settings: the defaults, power limits included.
                run.WritePage(1, 1, 2);
                run.WritePage(6, 32, 0);
                run.Run("cpuoc_bg_107", "CPUOC_BG, 107 Done.");
                // Without the flag the defaults reach the power limits too: 55 on control 48 and
                // 115 on control 47.
                Assert.Equal(55m, run.Active(48));
                Assert.Equal(115m, run.Active(47));
            }
        }

        [Fact]
        public void Command10a_LoadsTheDefaults_ForTheCurrentPowerMode()
        {
            using (var run = new ProgramRun())
            {
                // The non-default starting values make the command's reset of control 29 to 54
                // visible.
                run.SetActive(29, 50);
                run.SetActive(48, 45);
                run.Start();

                run.Run("cpuoc_bg_10a", "CPUOC_BG, 10a Done.");

                Assert.Equal(54m, run.Active(29));
                Assert.Equal(160m, run.Active(102));
                Assert.Equal(-20m, run.Active(34));
                // Control 81 gets its own default, not the VR default left from the block before.
                Assert.Equal(0m, run.Active(81));
                // Power limits are loaded in performance mode only.
                Assert.Equal(45m, run.Active(48));
            }
        }

        [Fact]
        public void Command10b_AddsTheOffsetToEachPerformanceCoreDefault()
        {
            using (var run = new ProgramRun())
            {
                run.Start();
                // Byte 252 of page 6 holds the offset, 2 here. Control 29's default of 54 becomes
                // 56 and is also stored at page 6 byte 53, the byte Command106 reads for control
                // 29.
                run.WritePage(6, 252, 2);

                run.Run("cpuoc_bg_10b", "CPUOC_BG, 10b Done.");

                Assert.Equal(56m, run.Active(29));
                Assert.Equal(50m, run.Active(97));
                Assert.Equal(40m, run.Active(4500));
                Assert.Equal(56, run.Page(6)[53]);
                Assert.Equal(50, run.Page(6)[60]);
            }
        }

        [Fact]
        public void Command10c_SetsDefaultRatiosVrAndVoltages()
        {
            using (var run = new ProgramRun())
            {
                run.SetActive(29, 50);
                // Controls 29, 4515 and voltage 145 start away from their defaults, and the
                // command must bring them back to 54, 40 and 0.
                run.SetActive(4515, 30);
                run.SetActive(145, 1.2m);
                run.Start();

                run.Run("cpuoc_bg_10c", "CPUOC_BG, 10c Done.");

                Assert.Equal(54m, run.Active(29));
                Assert.Equal(40m, run.Active(4515));
                Assert.Equal(0m, run.Active(140));
                Assert.Equal(0m, run.Active(145));
                Assert.Equal(160m, run.Active(102));
            }
        }

        [Fact]
        public void WithoutControl140_EachVoltageResetSkipsItAndFinishes()
        {
            using (var run = new ProgramRun())
            {
                // Control 140 is removed before Start. All four commands must still log their Done
                // lines, and two log that 0x8C, which is 140, is missing.
                run.RemoveControl(140);
                run.Start();

                run.Run("cpuoc_bg_106", "CPUOC_BG, 106 Done.");
                run.Run("cpuoc_bg_107", "CPUOC_BG, 107 Done.");
                run.Run("cpuoc_bg_10a", "CPUOC_BG, 10a Done.");
                run.Run("cpuoc_bg_10c", "CPUOC_BG, 10c Done.");
                Assert.Contains("CPUOC_BG, SetXTUToXTU ERROR, override voltage 0x8C == null", run.OutLog());
                Assert.Contains("CPUOC_BG, LoadDefault CPU voltage 0x8C = null", run.OutLog());
            }
        }

        [Fact]
        public void OtherEntries_AreLoggedAsErrors_OrIgnoredWithoutThePrefix()
        {
            using (var run = new ProgramRun())
            {
                run.Start();

                // This entry contains 104 but lacks the prefix, so it must be ignored. Byte 0xFE
                // of page 6 stays 0, where a 104 would have set it.
                run.Send("control panel 104");
                run.Send("cpuoc_bg_999");

                Assert.True(ProgramRun.WaitFor(() => run.OutLog().Contains("cpuoc_bg, inLog Error, log=cpuoc_bg_999")));
                Assert.DoesNotContain("control panel 104", run.OutLog());
                Assert.Equal(0, run.Page(6)[0xFE]);
            }
        }
    }
}
