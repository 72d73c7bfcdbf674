/*
 * Restores default settings through the static GlobalOCModel, in a fixed order. First it handles
 * per-core ratio controls, then control 140, then the voltage overrides and offsets held in the
 * model's default tables, and finally control 102. The ratio steps and the control 102 step each
 * run only if TuningControls contains that id, while the two table loops have no such check. Ratio
 * and offset steps end in a DoubleCheck call given the stored default, and ApplyChanges(false)
 * runs once after every step. Each control adds one line, or a "= null" line when it is absent, to
 * a single string that is written to the debug log only at the end.
 */
using ConsoleCPUOC_Background;
using CPUOC_Background.Model;
using Intel.Overclocking.SDK.Tuning;
using Microsoft.PowerShell;
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.ServiceProcess;
using System.Threading;
using System.Timers;

namespace ConsoleCPUOC_Background
{
    partial class Program
    {
        /// <summary>
        /// Takes no arguments and returns nothing; everything is read from and written to
        /// GlobalOCModel, whose TuningControls list and default tables are dereferenced directly,
        /// so they must already be populated when this runs.
        /// </summary>
        private static void SetDefaultRatioVRVoltageToXTU()
        {
            // Receives the out flag of each Write_XTU call; every call overwrites it, so it only
            // ever holds the report of the most recent write.
            bool bRestartRequired =false;
            // Holds the default of whichever control is being handled; it is reassigned in each
            // step and is what both DoubleCheck and the log line receive.
            decimal tuningValue = 0;
            // Receives the control's ActiveValue before any DoubleCheck or Write_XTU call for that
            // control, so it captures the value as it stood before this method touched it.
            decimal tuningValue2 = 0;
         
            // Log text built across all steps, one "\r\n"-terminated line per control; it is
            // written only by the final DebugLog call, so an exception part-way means none of it
            // is logged.
            string msg = "";
            // The Find guard keeps GetCoreRatioDefault and the ActiveValue read from running for a
            // control the model does not list; without it the ActiveValue access would dereference
            // null. Each ratio block below repeats this shape with its own id.
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 29U))
            {
                // The id is passed as a decimal literal; 29.0000000M equals 29 numerically, so
                // this matches the later blocks that pass plain integers such as 42.
                tuningValue = GlobalOCModel.GetCoreRatioDefault(29.0000000M);

                // Repeats the same Find as the guard, so the list is searched twice for each
                // present control.
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 29U).ActiveValue;
                // DoubleCheck gets the id, the default and the model; unlike the voltage steps
                // further down, no Write_XTU call precedes it in this block.
                DoubleCheck(29U, tuningValue, GlobalOCModel);
                // The label counts P cores in order rather than showing ids: 29 through 32 are
                // logged as P Core 1 to 4.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 1=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                // An absent control is logged with "= null" and skipped, and processing continues
                // with the next id.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 1 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 30U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(30.0000000M);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 30U).ActiveValue;
                DoubleCheck(30U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 2=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 2 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 31U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(31.0000000M);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 31U).ActiveValue;
                DoubleCheck(31U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 3=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 3 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 32U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(32.0000000M);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 32U).ActiveValue;
                DoubleCheck(32U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 4=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 4 = null\r\n";
            }

            // The P-core ids are not contiguous: after 32 the list continues with 42 and 43,
            // logged as P Core 5 and 6.
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 42U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(42);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 42U).ActiveValue;
                DoubleCheck(42U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 5=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 5 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 43U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(43);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 43U).ActiveValue;
                DoubleCheck(43U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 6=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 6 = null\r\n";
            }
            
            
            // Ids 96 and 97 are logged as P Core 7 and 8.
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 96U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(96);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 96U).ActiveValue;
                DoubleCheck(96U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 7=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 7 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 97U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(97);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 97U).ActiveValue;
                DoubleCheck(97U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 8=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 8 = null\r\n";
            }

            // Ids 107 and 108 close the P-core list as P Core 9 and 10, for ten P-core ids in all.
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 107U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(107);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 107U).ActiveValue;
                DoubleCheck(107U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 9=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 9 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 108U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(108);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 108U).ActiveValue;
                DoubleCheck(108U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 10=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU P Core 10 = null\r\n";
            }
            // E1~E16
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4500U))
            {
                // E-core ids run contiguously from 4500 to 4515, so the label number is the id
                // minus 4499; for example 4510 is logged as E Core 11.
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4500);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4500U).ActiveValue;
                DoubleCheck(4500U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 1=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 1 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4501U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4501);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4501U).ActiveValue;
                DoubleCheck(4501U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 2=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 2 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4502U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4502);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4502U).ActiveValue;
                DoubleCheck(4502U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 3=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 3 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4503U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4503);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4503U).ActiveValue;
                DoubleCheck(4503U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 4=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 4 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4504U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4504);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4504U).ActiveValue;
                DoubleCheck(4504U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 5=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 5= null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4505U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4505);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4505U).ActiveValue;
                DoubleCheck(4505U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 6=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 6 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4506U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4506);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4506U).ActiveValue;
                DoubleCheck(4506U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 7=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 7 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4507U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4507);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4507U).ActiveValue;
                DoubleCheck(4507U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 8=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 8 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4508U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4508);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4508U).ActiveValue;
                DoubleCheck(4508U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 9=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 9 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4509U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4509);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4509U).ActiveValue;
                DoubleCheck(4509U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 10=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 10 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4510U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4510);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4510U).ActiveValue;
                DoubleCheck(4510U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 11=" + tuningValue.ToString() + "\r\n";

            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 11 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4511U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4511);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4511U).ActiveValue;
                DoubleCheck(4511U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 12=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 12 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4512U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4512);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4512U).ActiveValue;
                DoubleCheck(4512U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 13=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 13 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4513U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4513);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4513U).ActiveValue;
                DoubleCheck(4513U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 14=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 14 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4514U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4514);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4514U).ActiveValue;
                DoubleCheck(4514U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 15=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 15 = null\r\n";
            }
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 4515U))
            {
                tuningValue = GlobalOCModel.GetCoreRatioDefault(4515);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 4515U).ActiveValue;
                DoubleCheck(4515U, tuningValue, GlobalOCModel);
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 16=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                // After E Core 16 (id 4515), no further ratio controls are handled; the remaining
                // steps write the voltage-labelled controls and the VR control.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU E Core 16 = null\r\n";
            }
            // Control 140 (0x8C, as the log line says) is set to zero directly, with no
            // DoubleCheck.
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 140U))
            {
                // Writes 0 directly; the resulting out flag replaces any earlier one.
                GlobalOCModel.Write_XTU(140, 0, out bRestartRequired);
                // The success line carries no value, since the value written here is always 0.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU CPU voltage 0x8C, \r\n";
            }
            else
            {
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU CPU voltage 0x8C = null\r\n";
            }
            // Walks the override table as stored, and an empty table writes nothing. There is no
            // Find guard here, so every key is written whether or not TuningControls lists it.
            foreach (KeyValuePair<decimal, short> pair in GlobalOCModel.Default_Other_Cores_Voltage_Override)
            {
                // The decimal key is cast to uint, which drops any fractional part (83.0M gives
                // 83) and throws OverflowException if the truncated key falls outside the uint
                // range.
                uint id_1 = (uint)pair.Key;
                // Each override is set to zero, and the value stored in the table is never used.
                // Unlike the offsets, no DoubleCheck follows, so a failed write goes unnoticed.
                GlobalOCModel.Write_XTU(id_1, 0, out bRestartRequired);
                // Concatenation renders id_1 as its decimal digits in the log line.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU CPU voltage " + id_1 + ", \r\n";
            }
            // Each offset is written to zero, then checked against its stored default, one control
            // at a time and in table order.
            foreach (KeyValuePair<decimal, decimal> pair in GlobalOCModel.Default_Core_Voltage_Offset)
            {
                // Uses the same truncating uint cast as the override loop.
                uint id = (uint)pair.Key;
                // The table value is the default handed to DoubleCheck and shown in the log; the
                // value actually written is 0.
                tuningValue = pair.Value;
                // No guard precedes this Find, so a key with no matching control makes Find return
                // null. The ActiveValue read then throws NullReferenceException, which ends the
                // method before ApplyChanges and the log write.
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == id).ActiveValue;
                GlobalOCModel.Write_XTU(id, 0, out bRestartRequired);
                // Pauses 100 ms between the write and DoubleCheck; the delay applies to every
                // entry, so a table of ten offsets adds at least one second.
                Thread.Sleep(100);
                // DoubleCheck receives the table's default rather than the 0 just written. For a
                // stored default of -50, the control is written 0 and DoubleCheck is then handed
                // -50.
                DoubleCheck(id, tuningValue, GlobalOCModel);

                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU CPU voltage offset id=" + id + ", defaultValue=" + tuningValue + "\r\n";


            }
            // Control 102 is the last control handled, after every voltage offset.
            if (null != GlobalOCModel.TuningControls.Find(x => x.Id == 102U))
            {
                // Convert.ToDecimal turns Default_CPU_VR into the decimal type used both for the
                // write and for DoubleCheck.
                tuningValue = Convert.ToDecimal(GlobalOCModel.Default_CPU_VR);
                tuningValue2 = GlobalOCModel.TuningControls.Find(x => x.Id == 102U).ActiveValue;
                // Writes one less than the default: with a Default_CPU_VR of 5, the value 4 is
                // written here.
                GlobalOCModel.Write_XTU(102U, tuningValue - 1, out bRestartRequired);
                Thread.Sleep(100);
                // DoubleCheck is then given the default itself, 5 in the example above, after the
                // same 100 ms pause used for the offsets.
                DoubleCheck(102U, tuningValue, GlobalOCModel);
                // The log records the default, not the value one lower that was written.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU VR Value=" + tuningValue.ToString() + "\r\n";
            }
            else
            {
                // If control 102 is absent, nothing is written for it, but ApplyChanges below
                // still runs.
                msg += "CPUOC_BG, SetDefaultRatioVRVoltageToXTU CPU VR = null\r\n";
            }


            // Called once, after every ratio, voltage and VR step, with false as its argument; it
            // runs even when every guarded control was absent.
            GlobalOCModel.SetTuning.ApplyChanges(false);


            // The accumulated text goes out in a single call, so the per-control lines appear in
            // the order the steps ran.
            DebugLog.WriteDbgLog2Outlog(msg);
        }//end=SetDefaultRatioVRVoltageToXTU
       
    }//end=Program

}
