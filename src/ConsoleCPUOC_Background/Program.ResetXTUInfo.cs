/*
 * Puts the CPU tuning controls back into a known state for a given power mode, working on the
 * static GlobalOCModel that Program shares. ResetXTUInfo is the entry point. In mode 2 it asks
 * dchuModel whether settings were saved and hands off to SetToXTU or LoadDefault; in every other
 * mode it calls SetXTUToXTU. SetXTUToXTU walks a fixed sequence of control ids and writes or
 * checks each against a target value. It builds one log string along the way, then commits with
 * ApplyChanges and writes the log in a single call. The Jalrevan5 customer id in _CustomId adds
 * two graphics controls to that sequence.
 */
using CPUOC_Background.Model;
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace ConsoleCPUOC_Background
{
    partial class Program
    {
        /// <summary>
        /// Routes a power-mode change to one of three reset paths and writes nothing itself.
        /// powerMode is compared only with 2, so 0, 1, 3 or any negative value all take the
        /// SetXTUToXTU branch.
        /// </summary>
        private static void ResetXTUInfo(int powerMode)
            {
                if (powerMode == 2)
                {
                // IsSaved returns an int, and only exactly 1 counts as saved; 0, -1 or any other
                // value falls through to LoadDefault. For example, IsSaved() == 1 with powerMode 2
                // sends the stored settings through SetToXTU.
                int saved = dchuModel.IsSaved();
                    if (saved == 1)
                    {
                        DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Performance Mode, Saved, Set Saved Info to XTU.");
                        // SetToXTU takes no argument, so the saved values it applies come from
                        // state held outside this method.
                        SetToXTU();
                    }
                    else
                    {
                        DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Performance Mode, NOT Saved, Set Default Info to XTU.");
                        // powerMode is passed on unchanged, so LoadDefault always receives 2 from
                        // this call.
                        LoadDefault(powerMode);
                    }
                }
                else
                {
                    // Every mode other than 2 lands here whatever the saved state, because IsSaved
                    // is not consulted on this branch.
                    SetXTUToXTU();
                }
            }

        /// <summary>
        /// Resets CPU voltage, voltage overrides, voltage offsets, graphics voltages and per-core
        /// ratios to their defaults, in a fixed order. Most controls that are absent from
        /// TuningControls are logged as ERROR and skipped. The ids in the two default dictionaries
        /// are looked up without a null check, so they are assumed to exist.
        /// All writes are committed by one ApplyChanges call at the end.
        /// </summary>
        private static void SetXTUToXTU()
        {
            // Log lines are appended here and written once at the end. Each ends in "\r\n", so the
            // output keeps the order in which the steps ran.
            string strDebugLog = "";
            decimal defaultValue = 0;
            decimal activeValue = 0;
            // Receives Write_XTU's out flag on each call, so after the loops it holds only the
            // result of the last write.
            bool bRestartRequired = false;
            #region CPU VR
            // Control 102 is handled by DoubleCheck alone, without a direct Write_XTU call, unlike
            // control 140 below.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 102) != null)
                {
                // The target comes from the model's stored Default_CPU_VR, converted with
                // Convert.ToDecimal. Most other ids instead use the control's own DefaultValue.
                defaultValue = Convert.ToDecimal(GlobalOCModel.Default_CPU_VR);
                activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 102).ActiveValue;

                // DoubleCheck receives the id, the target value and the model. Every checked
                // control in this method uses the same three-argument pattern.
                DoubleCheck(102, defaultValue, GlobalOCModel);

                strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU CPU_VR=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, CPU VR == null\r\n";
                }
                #endregion
            #region Voltage override and offset
            // Control 140 is labelled 0x8C in the log, which is 140 in hex (8 × 16 + 12). The
            // graphics entries below use the same style: 0x51 is 81 and 0x53 is 83.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 140) != null)
                {
                // This target is the control's own DefaultValue, read from the same TuningControls
                // entry that was just found.
                defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 140).DefaultValue;
                // Unlike the CPU VR step, this control is written directly with its DefaultValue
                // and is not passed to DoubleCheck afterward.
                GlobalOCModel.Write_XTU(140, defaultValue, out bRestartRequired);
                strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU override voltage 0x8C, defaultValue= " + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, override voltage 0x8C == null\r\n";
                }
            // Each key is a control id stored as a decimal; this loop does not use the
            // dictionary's short values.
            foreach (KeyValuePair<decimal, short> row in GlobalOCModel.Default_Other_Cores_Voltage_Override)
                {
                    // The explicit decimal-to-uint cast drops any fraction, so 141.0m becomes 141.
                    // It throws OverflowException for a negative or too-large key.
                    uint Id = (uint)row.Key;
                    // defaultValue here feeds only the log line. The value actually written on the
                    // next line is 0 for every id in the dictionary.
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == Id).DefaultValue;
                    GlobalOCModel.Write_XTU(Id, 0, out bRestartRequired);
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU override voltage id=" + Id.ToString() + ", defaultValue= " + defaultValue.ToString() + "\r\n";
                }
            // Each key is a control id and each value is the target passed to DoubleCheck. This
            // dictionary, not the control's DefaultValue, decides the final offset.
            foreach (KeyValuePair<decimal, decimal> row in GlobalOCModel.Default_Core_Voltage_Offset)
                {
                    uint Id = (uint)row.Key;
                    defaultValue = row.Value;
                    activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == Id).ActiveValue;
                    // Each offset is first written as 0 and then checked against the dictionary's
                    // value after the pause.
                    GlobalOCModel.Write_XTU(Id, 0, out bRestartRequired);
                // The 100 ms pause runs once per entry, so the loop takes at least entries × 100
                // ms. With 8 entries that is 0.8 s before the graphics and ratio steps begin.
                System.Threading.Thread.Sleep(100);
                // For an entry mapping some id to -50, the control is written 0 and then -50 is
                // handed to DoubleCheck as the target.
                DoubleCheck(Id, defaultValue, GlobalOCModel);

                strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU voltage offset id=" + Id.ToString() + ", defaultValue=" + defaultValue.ToString() + "\r\n";
            }
            #endregion
            #region CPU Graphics Core and Graphics Media
            // Only the Jalrevan5 customer id enters this block. For every other customer, no
            // graphics line, not even an error, appears in the log.
            if (_CustomId == (int)DCHUModel.Customer.Jalrevan5)
            {
                // Both 81 and 83 must be present. If either is missing, neither is checked, so the
                // pair is reset together or not at all.
                if ((GlobalOCModel.TuningControls.Find(x => x.Id == 83) != null) && (GlobalOCModel.TuningControls.Find(x => x.Id == 81) != null))
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 81).DefaultValue;
                    activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 81).ActiveValue;

                    // Control 81 is checked before 83, and both use their own DefaultValue as the
                    // target.
                    DoubleCheck(81, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU CPU Graphics Core and Graphics Media Voltage 0x51=" + defaultValue.ToString() + "\r\n";

                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 83).DefaultValue;
                    activeValue = GlobalOCModel.TuningControls.Find(x => x.Id == 83).ActiveValue;

                    DoubleCheck(83, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU CPU Graphics Core and Graphics Media Voltage Offset=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    // This generic error line is always written in this branch, followed by one
                    // line per missing id. If both ids are missing, both the 0x51 and 0x53 lines
                    // appear.
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU CPU Graphics Core and Graphics Media ERROR\r\n";

                    if (GlobalOCModel.TuningControls.Find(x => x.Id == 81) == null)
                    {
                        strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU XTU 0x51 = null\r\n";
                    }

                    if (GlobalOCModel.TuningControls.Find(x => x.Id == 83) == null)
                    {
                        strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU XTU 0x53 = null\r\n";
                    }
                }
            }
            #endregion
            #region P-core
            // The ten P-core ratio ids are not consecutive: 29, 30, 31, 32, 42, 43, 96, 97, 107
            // and 108 map in that order to the log labels P Core 1 to P Core 10. Each block runs
            // on its own, so a missing id logs an ERROR line and the next block still runs.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 29) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 29).DefaultValue;
                    // GetCoreRatioDefault's result is kept in activeValue. The target passed to
                    // DoubleCheck is still the control's DefaultValue from the line above.
                    activeValue = GlobalOCModel.GetCoreRatioDefault(29);

                    DoubleCheck(29, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 1=" + defaultValue.ToString() + "\r\n";
                }
            else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 1 == null\r\n";
                }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 30) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 30).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(30);

                    DoubleCheck(30, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 2=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 2 == null\r\n";
                }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 31) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 31).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(31);

                    DoubleCheck(31, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 3=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 3 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 32) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 32).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(32);

                    DoubleCheck(32, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 4=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 4 == null\r\n";
                }

                // After P Core 4 (id 32) the numbering jumps to id 42 for P Core 5. A new P-core
                // block needs both its id and its label chosen by this mapping.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 42) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 42).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(42);

                    DoubleCheck(42, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 5=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 5 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 43) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 43).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(43);

                    DoubleCheck(43, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 6=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 6 == null\r\n";
                }

                // P Cores 7 and 8 use ids 96 and 97, and P Cores 9 and 10 use ids 107 and 108.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 96) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 96).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(96);

                    DoubleCheck(96, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 7=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 7 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 97) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 97).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(97);

                    DoubleCheck(97, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 8=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 8 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 107) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 107).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(107);

                    DoubleCheck(107, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 9=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 9 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 108) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 108).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(108);

                    DoubleCheck(108, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU P Core 10=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, P Core 10 == null\r\n";
                }
                #endregion
            #region E-core
            // E-core ids run consecutively from 4500 to 4515, so the log label is id − 4499. For
            // example, 4509 is logged as E Core 10 and 4515 as E Core 16.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4500) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4500).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4500);

                    DoubleCheck(4500, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 1=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 1 == null\r\n";
                }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4501) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4501).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4501);

                    DoubleCheck(4501, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 2=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 2 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4502) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4502).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4502);

                    DoubleCheck(4502, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 3=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 3 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4503) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4503).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4503);

                    DoubleCheck(4503, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 4=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 4 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4504) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4504).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4504);

                    DoubleCheck(4504, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 5=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 5 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4505) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4505).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4505);

                    DoubleCheck(4505, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 6=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 6 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4506) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4506).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4506);

                    DoubleCheck(4506, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 7=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 7 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4507) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4507).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4507);

                    DoubleCheck(4507, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 8=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 8 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4508) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4508).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4508);

                    DoubleCheck(4508, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 9=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 9 == null\r\n";
                }

                // This follows the same E-core pattern: the control's DefaultValue is the target,
                // and a missing control logs an ERROR line without stopping the method.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4509) != null)
                {
                defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4509).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4509);

                    DoubleCheck(4509, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 10=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 10 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4510) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4510).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4510);

                    DoubleCheck(4510, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 11=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 11 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4511) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4511).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4511);

                    DoubleCheck(4511, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 12=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 12 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4512) != null)
                {
                defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4512).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4512);

                    DoubleCheck(4512, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 13=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 13 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4513) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4513).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4513);

                    DoubleCheck(4513, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 14=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 14 == null\r\n";
                }

                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4514) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4514).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4514);

                    DoubleCheck(4514, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 15=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 15 == null\r\n";
                }

                // This is the last ratio block. Its DoubleCheck runs just before ApplyChanges, so
                // nothing else is checked after it.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 4515) != null)
                {
                    defaultValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4515).DefaultValue;
                    activeValue = GlobalOCModel.GetCoreRatioDefault(4515);

                    DoubleCheck(4515, defaultValue, GlobalOCModel);

                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU E Core 16=" + defaultValue.ToString() + "\r\n";
                }
                else
                {
                    strDebugLog = strDebugLog + "CPUOC_BG, SetXTUToXTU ERROR, E Core 16 == null\r\n";
                }
            #endregion
            // Runs after all the checks and writes above, even when some controls were missing and
            // got only ERROR lines.
            GlobalOCModel.SetTuning.ApplyChanges(false);
            // The log is written only after ApplyChanges returns. If any earlier step throws, none
            // of the collected lines are logged.
            DebugLog.WriteDbgLog2Outlog(strDebugLog);
        }

    }
}
