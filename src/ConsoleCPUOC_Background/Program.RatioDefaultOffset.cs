/*
 * Sets the ratio of up to ten tuning controls, found by Id in GlobalOCModel.TuningControls, to
 * each control's default value plus one offset byte read from the app settings. For each control
 * that is present, the target goes first to DoubleCheck and then to DCHU.SetCoreRatio, and a line
 * is added to a log buffer. A missing control only adds a "= null" line.
 * GlobalOCModel.SetTuning.ApplyChanges runs only after all ten blocks, and the collected log is
 * written last in one DebugLog call.
 */
using ConsoleCPUOC_Background;
using CPUOC_Background;
using CPUOC_Background.Model;
using Intel.Overclocking.SDK.Tuning;
using System.Security.Principal;

namespace ConsoleCPUOC_Background
{
internal partial class Program
{
    /// <summary>
    /// Handles the fixed Ids 29, 30, 31, 32, 42, 43, 96, 97, 107 and 108 in that order, logged as P
    /// Core 1 to 10. Each block stands alone, so a missing Id does not stop the later ones.
    /// </summary>
    private static void SetRatioDefaultOffset()
    {
        // A one-element array gives ReadAppSettings a single byte to fill through its ref
        // parameter.
        byte[] b = new byte[1];
        DCHU.ReadAppSettings(6, 252, 1, ref b[0]);
        // The offset comes from a byte, so it is always between 0 and 255. It can only raise the
        // default, never lower it.
        int setRatioDefaultOffset = b[0];
        decimal activeValue = 0.0m;
        decimal defaultValue = 0.0m;
        // Each block appends one CRLF-terminated line here, so a full run yields ten lines whether
        // or not each control was found.
        string outlog = "";

        //C1
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 29) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 29).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 29).DefaultValue;
            // DoubleCheck and SetCoreRatio both get the tuning control's Id (29 here).
            DoubleCheck(29, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            // The target is a decimal but SetCoreRatio takes an int, so the cast drops the
            // fractional part. A default of 45.5 with an offset of 2 sends 47 here, while
            // DoubleCheck got 47.5 and the log line shows 47.5.
            DCHU.SetCoreRatio(29, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 1=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            // This branch sends nothing to DoubleCheck or SetCoreRatio for this Id.
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 1 = null" + "\r\n";
        }

        //C2
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 30) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 30).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 30).DefaultValue;
            // The target is always built from the default value, not the current one, so repeated
            // runs with the same offset set the same ratio instead of adding up. With a default of
            // 42 and an offset of 3, every run sends 45.
            DoubleCheck(30, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(30, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 2=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 2 = null" + "\r\n";
        }

        //C3
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 31) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 31).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 31).DefaultValue;
            DoubleCheck(31, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(31, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 3=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 3 = null" + "\r\n";
        }

        //C4
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 32) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 32).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 32).DefaultValue;
            DoubleCheck(32, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(32, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 4=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 4= null" + "\r\n";
        }

        //C5
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 42) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 42).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 42).DefaultValue;
            // The Ids jump from 32 to 42 here. The Id passed to DoubleCheck and SetCoreRatio must
            // match the one in this block's Find lambdas, or another control's default would be
            // applied under this Id.
            DoubleCheck(42, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(42, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 5=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 5= null" + "\r\n";
        }

        //C6
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 43) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 43).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 43).DefaultValue;
            DoubleCheck(43, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(43, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 6=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 6= null" + "\r\n";
        }

        //C7
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 96) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 96).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 96).DefaultValue;
            DoubleCheck(96, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(96, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 7=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 7= null" + "\r\n";
        }

        //C8
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 97) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 97).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 97).DefaultValue;
            DoubleCheck(97, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(97, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 8=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 8= null" + "\r\n";
        }

        //C9
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 107) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 107).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 107).DefaultValue;
            // Find is a linear search over TuningControls, and each block that finds its control
            // runs it three times for the same Id.
            DoubleCheck(107, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(107, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 9=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 9= null" + "\r\n";
        }

        //C10
        if (GlobalOCModel.TuningControls.Find(x => x.Id == 108) != null)
        {
            activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 108).ActiveValue;
            defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 108).DefaultValue;
            DoubleCheck(108, defaultValue + setRatioDefaultOffset, GlobalOCModel);
            DCHU.SetCoreRatio(108, (int)(defaultValue + setRatioDefaultOffset));
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 10=" + (defaultValue + setRatioDefaultOffset).ToString() + "\r\n";
        }
        else
        {
            outlog += "CPUOC_BG, SetRatioDefaultOffset P Core 10= null" + "\r\n";
        }

        // This runs once after all blocks, even when every Id was missing and nothing above was
        // set. Each SetCoreRatio call above therefore happens before this single apply.
        GlobalOCModel.SetTuning.ApplyChanges(false);
        // The buffer is written only here, so if any call above throws, none of this run's lines
        // reach the log.
        DebugLog.WriteDbgLog2Outlog(outlog);
    }
}
}
