/*
 * Restores the CPU tuning controls of the shared GlobalOCModel to their default values, then
 * applies all changes in one batch. LoadDefault walks a fixed sequence of controls, each found by
 * a numeric Id: power limits only when powerMode is 2, the CPU VR current limit, voltage controls
 * only when IsControlCenterControlCPUUnderVolting is set, and then ten P-core and sixteen E-core
 * ratio controls. A control missing from TuningControls is skipped and noted in the log instead of
 * being written. Most writes go through DoubleCheck, while the voltage controls use Write_XTU
 * directly or WriteToXTU, which writes a preliminary value before the target. ApplyChanges runs
 * after every section, and the collected log text is written once at the end.
 */
using CPUOC_Background.Model;
using Intel.Overclocking.SDK.Tuning;
using System;

namespace ConsoleCPUOC_Background
{
    partial class Program
    {
        /// <summary>
        /// Only a powerMode of 2 includes the power-limit controls; any other value goes straight
        /// to the CPU VR section. GlobalOCModel and its TuningControls list must already be
        /// populated, because every lookup dereferences them without a check.
        /// </summary>
        private static void LoadDefault(int powerMode)
        {
            // Collects one CRLF-terminated line for each control handled, whether found or not. It
            // is only emitted at the very end, so an exception partway through loses the whole
            // log.
            String log1 = "";
            // These scratch values are shared by every section below and overwritten in each, and
            // each section assigns them before reading them, so nothing carries over from an
            // earlier section.
            decimal value = 0;
            decimal activeValue = 0;
            decimal defaultValue = 0;
            // This is the shared out target of every direct Write_XTU call below, so it holds only
            // the flag from the last such call.
            Boolean bRestartRequired = false;

            // The power limits PL1 (Id 48), the time window (Id 66) and PL2 (Id 47) are restored
            // in that order. Each takes its value from a stored default on the model rather than
            // from the control's own DefaultValue.
            if (powerMode == 2)
            {
                #region PL1
                // The Find result is only tested for null. The write itself is keyed by Id, so the
                // control object is not used beyond this check.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 48u) != null)
                {
                    // Default_PL1 is converted to decimal because DoubleCheck takes its target as
                    // decimal, and defaultValue carries this number into both the write and the
                    // log line.
                    value = Convert.ToDecimal(GlobalOCModel.Default_PL1);
                    defaultValue = value;
                    value--;
                    // DoubleCheck gets the Id, the target and the model. Its outcome is not
                    // inspected here, and the log line records the intended default either way.
                    DoubleCheck(48u, defaultValue, GlobalOCModel);
                    log1 += "CPUOC_BG, LoadDefault PL1=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    log1 += "CPUOC_BG, LoadDefault PL1 = null\r\n";
                }
                #endregion 

                #region PL Time
                // Id 66 is handled like PL1: its default comes from Default_PLTime, and only
                // defaultValue reaches DoubleCheck and the log.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 66u) != null)
                {
                    value = Convert.ToDecimal(GlobalOCModel.Default_PLTime);
                    defaultValue = value;
                    value = 128;
                    DoubleCheck(66u, defaultValue, GlobalOCModel);
                    log1 += "CPUOC_BG, LoadDefault PL Time=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    log1 += "CPUOC_BG, LoadDefault PL Time = null\r\n";
                }
                #endregion

                #region PL2
                // PL2 comes after the time window, so the three power-limit writes reach the model
                // in the order PL1, time window, PL2.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 47u) != null)
                {
                    value = Convert.ToDecimal(GlobalOCModel.Default_PL2);
                    defaultValue = value;
                    value--;
                    DoubleCheck(47u, defaultValue, GlobalOCModel);
                    log1 += "CPUOC_BG, LoadDefault PL2=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    log1 += "CPUOC_BG, LoadDefault PL2 = null\r\n";
                }
                #endregion

            }

            #region  CPU VR Current Limit

            // The CPU VR current limit (Id 102) is restored on every call, whatever powerMode or
            // the undervolting flag say.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 102u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 102u).ActiveValue;
                // Default_CPU_VR is a default stored on the model, not the control's DefaultValue
                // property.
                value = Convert.ToDecimal(GlobalOCModel.Default_CPU_VR);
                defaultValue = value;
                value--;
                DoubleCheck(102u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadDefault CPU VR =" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadDefault CPU VR = null\r\n";
            }
            #endregion

            // The voltage controls are touched only when IsControlCenterControlCPUUnderVolting is
            // true; otherwise execution goes straight to the core ratios.
            if (IsControlCenterControlCPUUnderVolting)
            {
                #region CPU Voltage override ID 0x8C

                // Control 140 (0x8C) is reset to its own DefaultValue with a single Write_XTU
                // call. That call bypasses DoubleCheck and has no delay after it, unlike the power
                // and VR limits, which use stored model defaults.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 140u) != null)
                {
                    value = GlobalOCModel.TuningControls.Find(x => x.Id == 140u).DefaultValue;
                    // The restart flag goes into bRestartRequired, but nothing reads it.
                    GlobalOCModel.Write_XTU(140u, value, out bRestartRequired);
                    log1 += "CPUOC_BG, LoadDefault CPU voltage 0x8C, defaultValue=" + value.ToString() + "\r\n";
                }
                else
                {
                    log1 += "CPUOC_BG, LoadDefault CPU voltage 0x8C = null\r\n";
                }

                #endregion


                #region override voltage

                // Only the keys of Default_Other_Cores_Voltage_Override are used. Each key is cast
                // to a control Id, and the value written is that control's DefaultValue, not the
                // dictionary value. An empty dictionary writes nothing.
                foreach (var kvp in GlobalOCModel.Default_Other_Cores_Voltage_Override)
                {
                    uint id = (uint)kvp.Key;
                    // Unlike the single-control sections, there is no null check here. Every key
                    // must match a control in TuningControls; otherwise Find yields null, and
                    // reading DefaultValue throws before ApplyChanges is reached.
                    value = GlobalOCModel.TuningControls.Find(x => x.Id == id).DefaultValue;
                    GlobalOCModel.Write_XTU(id, value, out bRestartRequired);
                    log1 += "CPUOC_BG, LoadDefault override voltage id=" + id.ToString() + ", defaultValue=" + value.ToString() + "\r\n";
                }
                #endregion


                #region voltage offset
                // Unlike the override loop, each entry's Key is the control Id and its Value is
                // the default to restore.
                foreach (var kvp in GlobalOCModel.Default_Core_Voltage_Offset)
                {
                    uint id = (uint)kvp.Key;
                    value = kvp.Value;
                    // The same precondition as the override loop holds: the Id must exist in
                    // TuningControls, because the lookup result is dereferenced unchecked.
                    activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == id).ActiveValue;
                    // Each offset is first written as 0, given 100 ms, and only then set to its
                    // stored default through DoubleCheck. For a stored default of -50, the
                    // sequence is 0, pause, -50. All steps for one Id finish before the next entry
                    // starts.
                    GlobalOCModel.Write_XTU(id, 0, out bRestartRequired);
                    System.Threading.Thread.Sleep(100);
                    DoubleCheck(id, value, GlobalOCModel);
                    log1 += "CPUOC_BG, LoadDefault voltage offset id=" + id.ToString() + ", defaultValue=" + value.ToString() + "\r\n";
                }
                #endregion

                #region core graphics voltage
                // The graphics voltage reset runs only when _CustomId equals the Jalrevan5
                // customer value; for any other customer, this block is skipped entirely.
                if(_CustomId == (int)DCHUModel.Customer.Jalrevan5)
                {
                    // Both 83 (0x53) and 100 (0x64) must be present for the block to run, yet the
                    // writes go to 81 and 34. Those two are looked up without a null check, so
                    // they must also exist or the call throws.
                    if (GlobalOCModel.TuningControls.Find(x => x.Id == 83u) != null
                        && GlobalOCModel.TuningControls.Find(x => x.Id == 100u) != null)
                    {
                        // Control 81 is passed its own DefaultValue, as in SetXTUToXTU.
                        DoubleCheck(81u, GlobalOCModel.TuningControls.Find(x => x.Id == 81u).DefaultValue, GlobalOCModel);
                        log1 += "CPUOC_BG, LoadDefault CPU Graphics Core and Graphics Media Voltage 0x51, \r\n";
                        activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 34u).ActiveValue;
                        // Default_Voltage_GT supplies the target, and value, one less, becomes the
                        // preliminary write. A default of 0 is therefore written as -1, then as 0
                        // after WriteToXTU's 500 ms pause. The boolean WriteToXTU returns is not
                        // checked here.
                        value = Convert.ToDecimal(GlobalOCModel.Default_Voltage_GT);
                        defaultValue = value;
                        value--;
                        WriteToXTU(34u, defaultValue, value, GlobalOCModel);
                        log1 += "CPUOC_BG, LoadDefault CPU Graphics Core and Graphics Media Voltage Value=" + defaultValue.ToString() + "\r\n";
                    }
                    else
                    {
                        // When the guard fails, each missing Id gets its own log line, so both
                        // lines appear if neither control is present.
                        if (GlobalOCModel.TuningControls.Find(x => x.Id == 83u) == null)
                        {
                            log1 += "CPUOC_BG, LoadDefault XTU 0x53 = null\r\n";
                        }
                        if (GlobalOCModel.TuningControls.Find(x => x.Id == 100u) == null)
                        {
                            log1 += "CPUOC_BG, LoadDefault XTU 0x64 = null\r\n";
                        }
                    }
                }

                #endregion
            }

            #region P Core  
            // The P-core ratios are restored in core order, using Ids 29, 30, 31, 32, 42, 43, 96,
            // 97, 107 and 108 for cores 1 to 10.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 29u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 29u).ActiveValue;
                // GetCoreRatioDefault takes the Id as an int, so each number appears both as uint,
                // for the lookup and DoubleCheck, and as int, for the default.
                value = GlobalOCModel.GetCoreRatioDefault(29);
                defaultValue = value;
                value--;
                DoubleCheck(29u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadDefault P Core 1=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                // A missing P-core control is logged with an ERROR prefix, unlike the power-limit
                // and voltage sections, but the method still goes on to the next core.
                log1 += "CPUOC_BG, LoadDefault ERROR, P Core 1 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 30u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 30u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(30);
                defaultValue = value;
                value--;
                DoubleCheck(30u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadDefault P Core 2=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadDefault ERROR, P Core 2 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 31u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 31u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(31);
                defaultValue = value;
                value--;
                DoubleCheck(31u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadDefault P Core 3=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadDefault ERROR, P Core 3 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 32u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 32u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(32);
                defaultValue = value;
                value--;
                DoubleCheck(32u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadDefault P Core 4=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadDefault ERROR, P Core 4 == null\r\n";
            }
            // From core 5 onward, the log lines use the LoadBIOSDefault prefix instead of
            // LoadDefault, so anything reading the log sees both prefixes from one call.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 42u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 42u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(42);
                defaultValue = value;
                value--;
                DoubleCheck(42u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault P Core 5=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, P Core 5 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 43u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 43u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(43);
                defaultValue = value;
                value--;
                DoubleCheck(43u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault P Core 6=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, P Core 6 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 96u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 96u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(96);
                defaultValue = value;
                value--;
                DoubleCheck(96u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault P Core 7=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, P Core 7 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 97u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 97u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(97);
                defaultValue = value;
                value--;
                DoubleCheck(97u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault P Core 8=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, P Core 8 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 107u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 107u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(107);
                defaultValue = value;
                value--;
                DoubleCheck(107u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault P Core 9=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, P Core 9 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 108u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 108u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(108);
                defaultValue = value;
                // This second DoubleCheck on control 107 comes after core 9's own write above. It
                // passes 107 the default read for Id 108, matching the "set as core 9 value" log
                // line.
                DoubleCheck(107u, defaultValue, GlobalOCModel);
                // The log shows value before the decrement below, so it reports core 10's default.
                log1 += "CPUOC_BG, LoadBIOSDefault P Core 10 DefaultValue=" + value.ToString() + ", set as core 9 value \r\n";
                value--;
                // Control 108 itself is written only when its current ActiveValue differs from
                // the default.
                if (defaultValue != activeValue)
                {
                    DoubleCheck(108u, defaultValue, GlobalOCModel);
                    log1 += "CPUOC_BG, LoadBIOSDefault P Core 10=" + defaultValue.ToString() + "\r\n";
                }

            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, P Core  10 == null\r\n";
            }
            #endregion

            #region E Core
            // The E-core ratios use the consecutive Ids 4500 to 4515 for cores 1 to 16. Each is
            // restored like a P core: the default comes from GetCoreRatioDefault, it is written
            // through DoubleCheck, and an ERROR line is logged if the control is absent.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4500u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4500u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4500);
                defaultValue = value;
                value--;
                DoubleCheck(4500u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 1=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 1 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4501u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4501u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4501);
                defaultValue = value;
                value--;
                DoubleCheck(4501u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 2=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 2 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4502u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4502u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4502);
                defaultValue = value;
                value--;
                DoubleCheck(4502u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 3=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 3 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4503u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4503u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4503);
                defaultValue = value;
                value--;
                DoubleCheck(4503u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 4=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 4 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4504u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4504u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4504);
                defaultValue = value;
                value--;
                DoubleCheck(4504u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 5=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 5 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4505u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4505u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4505);
                defaultValue = value;
                value--;
                DoubleCheck(4505u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 6" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 6 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4506u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4506u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4506);
                defaultValue = value;
                value--;
                DoubleCheck(4506u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 7=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 7 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4507u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4507u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4507);
                defaultValue = value;
                value--;
                DoubleCheck(4507u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 8=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 8 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4508u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4508u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4508);
                defaultValue = value;
                value--;
                DoubleCheck(4508u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 9=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 9 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4509u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4509u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4509);
                defaultValue = value;
                value--;
                DoubleCheck(4509u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 10=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 10 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4510u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4510u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4510);
                defaultValue = value;
                value--;
                DoubleCheck(4510u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 11=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 11 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4511u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4511u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4511);
                defaultValue = value;
                value--;
                DoubleCheck(4511u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 12=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 12 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4512u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4512u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4512);
                defaultValue = value;
                value--;
                DoubleCheck(4512u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 13=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 13 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4513u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4513u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4513);
                defaultValue = value;
                value--;
                DoubleCheck(4513u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 14=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 14 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4514u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4514u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4514);
                defaultValue = value;
                value--;
                DoubleCheck(4514u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 15=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 15 == null\r\n";
            }
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4515u) != null)
            {
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4515u).ActiveValue;
                value = GlobalOCModel.GetCoreRatioDefault(4515);
                defaultValue = value;
                value--;
                DoubleCheck(4515u, defaultValue, GlobalOCModel);
                log1 += "CPUOC_BG, LoadBIOSDefault E Core 16=" + defaultValue.ToString() + "\r\n";
            }
            else
            {
                log1 += "CPUOC_BG, LoadBIOSDefault ERROR, E Core 16 == null\r\n";
            }
            #endregion
            // This runs once after every section, whatever was found or skipped, so all writes
            // made above are applied together. The argument is always false.
            GlobalOCModel.SetTuning.ApplyChanges(false);
            // The combined log from all sections is written in a single call after ApplyChanges.
            DebugLog.WriteDbgLog2Outlog(log1);
        }

        /// <summary>
        /// Writes a control twice: first pre_Set_Value, then set_value after a 500 ms pause. It
        /// returns only the second Write_XTU result, because the first is overwritten, and both
        /// restart flags are dropped. LoadDefault calls it for Id 34 with the target minus one as
        /// the preliminary value.
        /// </summary>
        private static Boolean WriteToXTU(uint id, decimal set_value, decimal pre_Set_Value, OverClockModel xtu)
        {
            Boolean isExecuteSuccess = false;
            isExecuteSuccess = xtu.Write_XTU(id, pre_Set_Value, out Boolean isNeedSR);
            // The pause separates the two writes, and the calling thread blocks for at least 500
            // ms on each call.
            System.Threading.Thread.Sleep(500);
            isExecuteSuccess = xtu.Write_XTU(id, set_value, out isNeedSR);
            return isExecuteSuccess;
        }
    }
}
