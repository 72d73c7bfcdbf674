/*
 * Restores saved CPU tuning by reading each stored value from DCHU, finding the matching control
 * in GlobalOCModel.TuningControls by its numeric id, and sending the value through Write_XTU for
 * the power limits, the VR current and id 81, or through DoubleCheck for core ratios and voltages.
 * Every block repeats one shape: look up the id, read a saved value and a default, write, then
 * append a line to a shared log string. The local temporaries are shared by all blocks, so each
 * block must assign them before its log line reads them. The under-volting part reads the P1
 * override first because every other core's override is derived from it.
 */
using CPUOC_Background.Model;
using Intel.Overclocking.SDK.Tuning;
using System;
using System.Collections.Generic;

namespace ConsoleCPUOC_Background {

    internal partial class Program {

        /// <summary>
        /// Re-applies the saved tuning through the tuning service in a fixed order: power limit 1,
        /// its time window, power limit 2, VR current, P-core ratios, E-core ratios, then
        /// undervolting and graphics voltage when enabled. Every value is staged first and
        /// committed together by ApplyChanges at the end. The log text is built up in str and
        /// written once at the end, so an exception part-way through loses the whole log.
        /// </summary>
        private static void SetToXTU() {
            // Every block appends to this one string, so the final log lists the blocks in the
            // order they ran, with one line per control or per missing control.
            string str = "";
            // Holds the value being written and is reused by every block, so each block assigns it
            // before writing or logging; the auto VR branch, for example, sets it to a fixed
            // literal.
            decimal temp_xtusetvalue = 0;
            // Holds the default shown in each log line and is reused by every block; in the power
            // limit 1 and power limit 2 blocks it is only logged, because their writes take the
            // stored default field directly.
            decimal temp_xtudefaultvalue = 0;
            // Set to the control's ActiveValue before that value is overwritten; the ratio blocks
            // log it as the active value next to the saved and default values.
            decimal _oldValue = 0;

            // Each Write_XTU call overwrites this flag, so only the most recent write's restart
            // result survives to be logged.
            bool bRestartRequired = false;
            // Find returns null when the platform does not expose this control id. That setting is
            // then skipped and an ERROR line is logged instead of writing.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 48) != null) {
                // Converting here gives the log a decimal form of the default, while the write
                // below passes Default_PL1 itself rather than this copy.
                temp_xtudefaultvalue = Convert.ToDecimal(GlobalOCModel.Default_PL1);
                // The saved power limit 1 from DCHU is both the second value written and the value
                // logged, so the log line matches what was staged last for id 48.
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetPowerLimit1CurrentValue());
                // The default is written first and the saved value 100 ms later, so the control
                // always passes through its default before settling on the saved value. The same
                // pattern is used for the time window, power limit 2 and manual VR current.
                GlobalOCModel.Write_XTU(48, GlobalOCModel.Default_PL1, out bRestartRequired);
                // Each of the four sleeps in the power-limit and VR blocks lasts 100 ms, so a call
                // blocks its thread for up to 400 ms when all four controls exist.
                System.Threading.Thread.Sleep(100);
                // Because the saved value is staged after the default, it is the last value held
                // for id 48 when ApplyChanges commits.
                GlobalOCModel.Write_XTU(48, temp_xtusetvalue, out bRestartRequired);
                // For a saved value of 45 and a default of 35, this appends CPUOC_BG, SetXTU
                // PL1=45, default_value=35. decimal.ToString uses the current culture, so a
                // fractional value such as 45.5 can print with a comma.
                str = str + "CPUOC_BG, SetXTU PL1=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                // When id 48 is absent, neither write nor the sleep happens, and the later blocks
                // still run.
                str += "CPUOC_BG, SetXTU ERROR, PL1 == null\r\n";
            }

            // Id 66 holds the power limit time window and is handled after power limit 1 and
            // before power limit 2.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 66) != null) {
                // The write below converts Default_PLTime again instead of reusing this variable;
                // both conversions produce the same decimal from the same field.
                temp_xtudefaultvalue = Convert.ToDecimal(GlobalOCModel.Default_PLTime);
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetPowerLimitTimeValue());
                // Same default-then-saved sequence as power limit 1, using the stored time-window
                // default.
                GlobalOCModel.Write_XTU(66, Convert.ToDecimal(GlobalOCModel.Default_PLTime), out bRestartRequired);
                System.Threading.Thread.Sleep(100);
                GlobalOCModel.Write_XTU(66, temp_xtusetvalue, out bRestartRequired);
                // This line is appended only after both writes have been issued, so its presence
                // means both Write_XTU calls returned without throwing.
                str = str + "CPUOC_BG, SetXTU PL Time=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                // A missing id 66 leaves power limit 1 and power limit 2 unaffected, because each
                // block checks only its own control.
                str += "CPUOC_BG, SetXTU ERROR, PL Time == null\r\n";
            }

            // Id 47 is power limit 2. The power-limit ids 48, 66 and 47 are neither consecutive
            // nor ascending, so each must be looked up by its exact value.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 47) != null) {
                temp_xtudefaultvalue = Convert.ToDecimal(GlobalOCModel.Default_PL2);
                // The saved power limit 2 comes from its own DCHU getter, and nothing here
                // compares it with power limit 1 before writing.
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetPowerLimit2CurrentValue());
                // Same default-then-saved sequence as power limit 1, using the stored power limit
                // 2 default.
                GlobalOCModel.Write_XTU(47, GlobalOCModel.Default_PL2, out bRestartRequired);
                System.Threading.Thread.Sleep(100);
                GlobalOCModel.Write_XTU(47, temp_xtusetvalue, out bRestartRequired);
                str = str + "CPUOC_BG, SetXTU PL2=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, PL2 == null\r\n";
            }

            // Id 102 is the VR current control. Its presence is checked once, and the mode
            // returned by DCHU.GetCPUVRAuto then picks one of three branches.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 102) != null) {
                // Only 1 and 0 are handled. Any other value writes nothing and logs the value it
                // received.
                int temp_VR_Auto = DCHU.GetCPUVRAuto();
                // The mode is logged before branching, so its raw value appears in the log even
                // when it matches neither branch.
                str = str + "CPUOC_BG, SetXTU VR_auto=" + temp_VR_Auto.ToString() + "\r\n";
                // Mode 1 selects the auto branch and mode 0 the manual one; the auto branch makes
                // one write and the manual branch makes two.
                if (temp_VR_Auto == 1) {
                    // In auto mode this fixed value is written once, with no default write before
                    // it. The saved manual current is not read in this branch.
                    temp_xtusetvalue = Convert.ToDecimal("4294967294");
                    // Convert.ToDecimal parses the literal each time this branch runs; the literal
                    // has no separators, so the current culture does not change the result.
                    GlobalOCModel.Write_XTU(102, temp_xtusetvalue, out bRestartRequired);
                    // Here the sleep follows the single write instead of separating two writes, so
                    // the auto and manual branches each pause once.
                    System.Threading.Thread.Sleep(100);
                    // Auto mode makes only one write, so the flag logged here is the result of
                    // exactly that write.
                    str = str + "CPUOC_BG, SetXTU CPU VR Current AUTO, , bRestartRequired=" + bRestartRequired.ToString() + "\r\n";
                }
                else if (temp_VR_Auto == 0) {
                    // The control is looked up a second time to read its ActiveValue before the
                    // manual writes replace it.
                    _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 102).ActiveValue;
                    // Default_CPU_VR is converted once and used for both the first write and the
                    // log line, unlike power limit 1 and power limit 2, whose writes take the
                    // field directly.
                    temp_xtudefaultvalue = Convert.ToDecimal(GlobalOCModel.Default_CPU_VR);
                    // The saved manual current from DCHU is written second, so it is the value
                    // left staged for id 102.
                    temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUVRCurrentValue());
                    // In manual mode the stored VR default is written before the saved current,
                    // matching the power-limit sequence.
                    GlobalOCModel.Write_XTU(102, temp_xtudefaultvalue, out bRestartRequired);
                    System.Threading.Thread.Sleep(100);
                    GlobalOCModel.Write_XTU(102, temp_xtusetvalue, out bRestartRequired);
                    // This line is appended only for mode 0; the auto branch logs the restart flag
                    // instead of a value and default.
                    str = str + "CPUOC_BG, SetXTU CPU VR Current Value=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
                }
                else {
                    // Any other mode, for example 2 or -1, ends up here: no write and no sleep
                    // happen for id 102, and only this text records the case.
                    str = str + "CPUOC_BG, SetXTU VR Auto error, VR_auto=" + temp_VR_Auto.ToString();
                }
            }
            else {
                // When id 102 is absent, DCHU.GetCPUVRAuto is never called and nothing about the
                // mode is logged.
                str += "CPUOC_BG, SetXTU ERROR, VR == null\r\n";
            }

            // The ratio blocks below differ from the power limits. Their default comes from the
            // control's own DefaultValue rather than a stored field, and the saved ratio is passed
            // to DoubleCheck instead of Write_XTU. The debug line records active, saved and
            // default values for comparison.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 29) != null) {
                // List.Find returns the first entry with a matching id, so this lookup and the one
                // on the next line reach the same entry even if an id appeared twice.
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 29).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 29).DefaultValue;
                // GetCPUCoreRatioCurrentValue takes the control id rather than a core number, so P
                // core 1 is requested with 29, not with 1.
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(29));
                // This debug line is written immediately, while str is written only at the end, so
                // the P and E debug lines appear in the output before the summary.
                DebugLog.WriteDbgLog2Outlog("P1, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                // Nothing from DoubleCheck is read back, so the summary line below reports the
                // saved value whatever happened inside the call.
                DoubleCheck(29, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 1=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 1 == null\r\n";
            }

            // Ids 29, 30, 31, 32, 42, 43, 96, 97, 107 and 108 are P cores 1 to 10, in that order.
            // The id and the core number do not follow each other, so a core must be added with
            // its exact id.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 30) != null) {
                // P core 2 repeats the P core 1 steps with id 30. The labels P2 and P Core 2 in
                // the two log lines must stay in step with the id when a block is copied or
                // edited.
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 30).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 30).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(30));
                DebugLog.WriteDbgLog2Outlog("P2, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(30, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 2=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 2 == null\r\n";
            }

            // Id 31 is P core 3. Each core block is independent, so a missing core logs its own
            // ERROR line and the next core still runs.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 31) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 31).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 31).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(31));
                DebugLog.WriteDbgLog2Outlog("P3, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(31, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 3=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 3 == null\r\n";
            }

            // Id 32 is P core 4, the last of the consecutive run 29 to 32; the next P core jumps
            // to id 42.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 32) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 32).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 32).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(32));
                DebugLog.WriteDbgLog2Outlog("P4, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(32, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 4=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 4 == null\r\n";
            }

            // Id 42 is P core 5. From here the ids come in pairs: 42 and 43, then 96 and 97, then
            // 107 and 108.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 42) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 42).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 42).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(42));
                DebugLog.WriteDbgLog2Outlog("P5, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(42, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 5=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 5 == null\r\n";
            }

            // Id 43 is P core 6; apart from the id, only its debug label P6 and summary label P
            // Core 6 differ from the other blocks.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 43) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 43).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 43).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(43));
                DebugLog.WriteDbgLog2Outlog("P6, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(43, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 6=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 6 == null\r\n";
            }

            // Id 96 is P core 7. On a processor that exposes six P cores, this block and the three
            // after it log ERROR lines and write nothing.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 96) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 96).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 96).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(96));
                DebugLog.WriteDbgLog2Outlog("P7, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(96, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 7=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 7 == null\r\n";
            }

            // Id 97 is P core 8, with the same lookup, debug line, DoubleCheck call and summary
            // line as the earlier cores.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 97) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 97).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 97).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(97));
                DebugLog.WriteDbgLog2Outlog("P8, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(97, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 8=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 8 == null\r\n";
            }

            // Id 107 is P core 9.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 107) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 107).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 107).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(107));
                DebugLog.WriteDbgLog2Outlog("P9, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(107, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 9=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 9 == null\r\n";
            }

            // Id 108 is P core 10, the last P core handled; no block exists for an eleventh.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 108) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 108).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 108).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(108));
                DebugLog.WriteDbgLog2Outlog("P10, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(108, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU P Core 10=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, P Core 10 == null\r\n";
            }

            // Ids 4500 to 4515 are E cores 1 to 16 in sequence. A missing id only skips that one
            // core.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4500) != null) {
                // The E core blocks follow the same steps as the P core blocks, with debug labels
                // E1 to E16 and summary labels E Core 1 to E Core 16.
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4500).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4500).DefaultValue;
                // E core n is requested with id 4499 + n, for example E core 1 with 4500 and E
                // core 16 with 4515.
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4500));
                DebugLog.WriteDbgLog2Outlog("E1, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4500, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 1=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 1 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4501) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4501).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4501).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4501));
                DebugLog.WriteDbgLog2Outlog("E2, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4501, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 2=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 2 == null\r\n";
            }

            // Id 4502 is E core 3.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4502) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4502).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4502).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4502));
                DebugLog.WriteDbgLog2Outlog("E3, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4502, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 3=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 3 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4503) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4503).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4503).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4503));
                DebugLog.WriteDbgLog2Outlog("E4, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4503, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 4=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 4 == null\r\n";
            }

            // Id 4504 is E core 5.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4504) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4504).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4504).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4504));
                DebugLog.WriteDbgLog2Outlog("E5, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4504, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 5=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 5 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4505) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4505).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4505).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4505));
                DebugLog.WriteDbgLog2Outlog("E6, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4505, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 6=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 6 == null\r\n";
            }

            // Id 4506 is E core 7.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4506) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4506).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4506).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4506));
                DebugLog.WriteDbgLog2Outlog("E7, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4506, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 7=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 7 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4507) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4507).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4507).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4507));
                DebugLog.WriteDbgLog2Outlog("E8, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4507, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 8=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 8 == null\r\n";
            }

            // Id 4508 is E core 9. With eight E cores exposed, ids 4500 to 4507 are restored, and
            // this block and the seven after it add eight ERROR lines to the log.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4508) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4508).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4508).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4508));
                DebugLog.WriteDbgLog2Outlog("E9, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4508, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 9=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 9 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4509) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4509).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4509).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4509));
                DebugLog.WriteDbgLog2Outlog("E10, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4509, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 10=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 10 == null\r\n";
            }

            // Id 4510 is E core 11.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4510) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4510).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4510).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4510));
                DebugLog.WriteDbgLog2Outlog("E11, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4510, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 11=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 11 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4511) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4511).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4511).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4511));
                DebugLog.WriteDbgLog2Outlog("E12, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4511, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 12=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 12 == null\r\n";
            }

            // Id 4512 is E core 13.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4512) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4512).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4512).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4512));
                DebugLog.WriteDbgLog2Outlog("E13, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4512, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 13=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 13 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4513) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4513).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4513).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4513));
                DebugLog.WriteDbgLog2Outlog("E14, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4513, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 14=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 14 == null\r\n";
            }

            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4514) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4514).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4514).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4514));
                DebugLog.WriteDbgLog2Outlog("E15, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4514, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 15=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 15 == null\r\n";
            }

            // Id 4515 is E core 16, the last E core handled; the voltage section follows.
            if (GlobalOCModel.TuningControls.Find(x => x.Id == 4515) != null) {
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 4515).ActiveValue;
                temp_xtudefaultvalue = GlobalOCModel.TuningControls.Find(x => x.Id == 4515).DefaultValue;
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCPUCoreRatioCurrentValue(4515));
                DebugLog.WriteDbgLog2Outlog("E16, active=" + _oldValue.ToString() + ", saved=" + temp_xtusetvalue.ToString() + ", default=" + temp_xtudefaultvalue.ToString());
                DoubleCheck(4515, temp_xtusetvalue, GlobalOCModel);
                str = str + "CPUOC_BG, SetXTU E Core 16=" + temp_xtusetvalue.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
            }
            else {
                str += "CPUOC_BG, SetXTU ERROR, E Core 16 == null\r\n";
            }


            // The voltage section runs only when this flag is set. Control 140 is skipped when
            // the SDK lacks it; the per-core ids are not checked before reading ActiveValue.
            if (IsControlCenterControlCPUUnderVolting) {
                // When id 140 is absent, the null-conditional operator yields null and ?? turns it
                // into 0, so _oldValue becomes 0 instead of throwing.
                _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 140)?.ActiveValue ?? 0;
                // The P1 override voltage becomes the base that every other core's override is
                // computed from.
                temp_xtusetvalue = Convert.ToDecimal(DCHU.GetP1OverrideVoltageValue());
                // Kept as a float so the per-core subtraction below is done in float arithmetic.
                float auxValue = (float)temp_xtusetvalue;
                // The P1 voltage is read and kept in auxValue even when id 140 is missing, so the
                // other cores' overrides are still computed from it.
                if (GlobalOCModel.TuningControls.Find(x => x.Id == 140) != null) {
                    // Id 140 receives the saved P1 voltage unchanged; only the other cores
                    // subtract a delta from it.
                    DoubleCheck(140, temp_xtusetvalue, GlobalOCModel);
                    str = str + "CPUOC_BG, SetXTU P1 Override Voltage Value=" + temp_xtusetvalue.ToString() + "\r\n";
                }
                else {
                    str += "CPUOC_BG, SetXTU ERROR, P1 Override Voltage == null\r\n";
                }
                // The keys of this dictionary decide which core ids receive an override. Its short
                // values are not read here; each core's delta comes from the saved settings
                // instead.
                foreach (KeyValuePair<decimal, short> pair in GlobalOCModel.Default_Other_Cores_Voltage_Override) {
                    // The explicit decimal-to-uint cast drops any fraction and throws
                    // OverflowException for a key outside the uint range, so a key of 141 becomes
                    // id 141.
                    uint _id = (uint)pair.Key;
                    _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == _id).ActiveValue;
                    // The saved delta is stored in thousandths and subtracted from the P1 voltage.
                    short svalue = DCHU.GetOtherOverrideVoltageValue((int)_id);
                    // For example, P1 = 1.2 and svalue = 50 give 1.2 - 0.050 = 1.15. A negative
                    // svalue raises the core above P1. Converting the float back to decimal keeps
                    // about 7 significant digits.
                    temp_xtusetvalue = Convert.ToDecimal(auxValue - (float)(svalue / 1000.0));
                    // Each core's computed override goes through DoubleCheck in the same way as
                    // the ratios.
                    DoubleCheck(_id, temp_xtusetvalue, GlobalOCModel);
                    // One line is appended per dictionary key, so an empty dictionary adds no
                    // override lines.
                    str = str + "CPUOC_BG, SetXTU Override Voltage Value=" + temp_xtusetvalue.ToString() + ", id= " + _id.ToString() + "\r\n";
                }
                // The keys here select the cores whose voltage offsets are restored. The value is
                // copied into temp_xtudefaultvalue but is not passed to DoubleCheck.
                foreach (KeyValuePair<decimal, decimal> pair in GlobalOCModel.Default_Core_Voltage_Offset) {
                    // This uses the same truncating cast as the override loop; both dictionaries
                    // list their ids as decimal keys.
                    uint _id = (uint)pair.Key;
                    temp_xtudefaultvalue = pair.Value;
                    _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == _id).ActiveValue;
                    // Offsets are saved in thousandths. For example, -50 becomes -0.05.
                    temp_xtusetvalue = Convert.ToDecimal(DCHU.GetCoreVoltageOffset((int)_id) / 1000.0);
                    // The offset goes to DoubleCheck as it is, with no P1 base added, unlike the
                    // override loop.
                    DoubleCheck(_id, temp_xtusetvalue, GlobalOCModel);
                    // The log records the id and the saved offset, but not the dictionary's
                    // default.
                    str = str + "CPUOC_BG, SetXTU CPU voltage offset id=" + _id.ToString() + ", saved_value=" + temp_xtusetvalue.ToString() + "\r\n";
                }

                // Graphics voltage is restored only for _CustomId 1, and only when both control 83
                // and control 100 are present.
                if (_CustomId == (int)DCHUModel.Customer.Jalrevan5) {
                    // The && operator short-circuits, so id 100 is looked up only when id 83
                    // exists. Nothing in this branch reads or writes id 100 beyond checking that
                    // it is present.
                    if (GlobalOCModel.TuningControls.Find(x => x.Id == 83) != null && GlobalOCModel.TuningControls.Find(x => x.Id == 100) != null) {
                        // Control 81 is set to 0 before the graphics offset is written, which the
                        // log line records as loading the BIOS default.
                        GlobalOCModel.Write_XTU(81, 0, out bRestartRequired);
                        // 0x51 in the message is 81 in hexadecimal, the id just written. This flag
                        // is the only restart result logged in the voltage section.
                        str = str + "CPUOC_BG, LoadBIOSDefault CPU Graphics Core and Graphics Media Voltage 0x51, , bRestartRequired=" + bRestartRequired.ToString() + "\r\n";
                        // Read before DoubleCheck, so it still holds the graphics control's value
                        // from before this restore.
                        _oldValue = GlobalOCModel.TuningControls.Find(x => x.Id == 83).ActiveValue;
                        temp_xtudefaultvalue = Convert.ToDecimal(GlobalOCModel.Default_Voltage_GT);
                        // The default is read only so it can be logged. Only the saved graphics
                        // voltage is sent to DoubleCheck.
                        temp_xtusetvalue = Convert.ToDecimal(DCHU.GetGraphicsVoltage());
                        // Only id 83 receives the saved graphics value; id 81 was set to 0 just
                        // before it.
                        DoubleCheck(83, temp_xtusetvalue, GlobalOCModel);
                        // The custom id is logged with the value, so the log shows which condition
                        // let this branch run.
                        str = str + "CPUOC_BG, SetXTU CPU Graphics and Graphics Media Voltage Offset=" + temp_xtusetvalue.ToString() + ", custom_id=" + _CustomId.ToString() + ", default_value=" + temp_xtudefaultvalue.ToString() + "\r\n";
                    }
                    else {
                        // This general line comes first, followed by one line for each control
                        // that is missing.
                        str += "CPUOC_BG, SetXTU Graphics Core and Graphics Media ERROR\r\n";
                        // The two checks are separate so the log names whichever control, or both,
                        // is missing.
                        if (GlobalOCModel.TuningControls.Find(x => x.Id == 83) == null) {
                            // 0x53 is 83 in hexadecimal.
                            str += "CPUOC_BG, SetXTU XTU 0x53 == null\r\n";
                        }
                        if (GlobalOCModel.TuningControls.Find(x => x.Id == 100) == null) {
                            // 0x64 is 100 in hexadecimal; when both controls are missing, both
                            // lines are appended.
                            str += "CPUOC_BG, SetXTU XTU 0x64 == null\r\n";
                        }
                    }
                }
            }
            // All staged writes are committed here in a single call, so nothing above should call
            // ApplyChanges on its own.
            GlobalOCModel.SetTuning.ApplyChanges(false);
            // The log is written only after the apply, so it reports what was sent rather than
            // what took effect.
            DebugLog.WriteDbgLog2Outlog(str);
        }
    }
}
