/*
 * Starts the background process: Main runs a fixed sequence of checks, loads the processor's
 * tuning limits, default values and current values through one OverClockModel, and publishes them
 * into numbered app-settings slots with DCHU.WriteAppSettings before parking its thread.
 * LoadingDataFromXTU is the data path. It initializes the model, copies scalar values to fixed
 * (block, offset) slots and maps each per-id collection entry to its slot through a switch, and
 * builds a text report of every value it reads. It writes that report to the debug log once, then
 * stores the model in GlobalOCModel for the rest of the class. A false result, from an empty ratio
 * list or from any exception, makes Main return before the remaining setup steps.
 */
using CPUOC_Background;
using CPUOC_Background.Model;
using Intel.Overclocking.SDK;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;

namespace ConsoleCPUOC_Background
{
    partial class Program
    {
        /// <summary>
        /// Publishes the defaults and current settings, then stays alive: the event-log handler
        /// and the per-second timer do the rest.
        /// </summary>
        static void Main(string[] args)
        {
            // The lock is raised before any check and lowered only after every setup step has run;
            // on the early return below, Main leaves without calling
            // SetLockForWaitingCC30_BG(false).
            SetLockForWaitingCC30_BG(true);
            // Only LoadingDataFromXTU's result is tested in Main; these three checks are called
            // for their effects, in this order, before any data is loaded.
            CheckXTUService();
            CheckPlatformCompatibility();
            CheckIfXTUServiceIsOK();
            // A false result ends Main here, so _CustomId, CheckUnderVoltingController and
            // InitialEventLog are skipped, and GlobalOCModel is not assigned by this call.
            if (!LoadingDataFromXTU())
            {
                return;
            }
            // _CustomId is read only after the model data has loaded and published, and before the
            // under-volting check and event-log setup run.
            _CustomId = dchuModel.GetCustomId();
            CheckUnderVoltingController();
            InitialEventLog();
            SetLockForWaitingCC30_BG(false);
            // Returning from Main would end the process; an infinite sleep keeps it running
            // without spinning the CPU.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Returns true only when every read and write below finished without throwing and the
        /// ratio list was non-empty. Writes happen one by one as each value is read, so a failure
        /// part way through leaves earlier slots written and later ones untouched. GlobalOCModel is
        /// assigned as the last step, so it keeps its previous value on any failure.
        /// </summary>
        private static bool LoadingDataFromXTU()
        {
			try
			{
                // Report text that grows with one line per value; it reaches the log in a single
                // write at the end, and only on success.
                string temp = "CPUOC_BG, LoadingDataFromXTU\r\n";
                var m = new OverClockModel();
                // Initial is called before any property or GetScaleDataList is read.
                m.Initial();

                // The first element is treated as the minimum ratio and the last as the maximum.
                // An empty list is the one explicit failure check in this method and stops
                // startup.
                List<decimal> RatioList = m.GetScaleDataList(6);
                if (RatioList.Count == 0)
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, cannot get core ratio, closing...");
                    return false;
                }

                // The (int) cast truncates a decimal toward zero, so 45.9 becomes 45.
                // BitConverter.GetBytes returns four bytes in machine byte order; on a
                // little-endian machine 45 becomes {45, 0, 0, 0}, so a length-1 write of the
                // leading byte carries the value only while it stays below 256.
                byte[] bTemp = BitConverter.GetBytes((int)RatioList[RatioList.Count - 1]);
                DCHU.WriteAppSettings(6, 224, 1, bTemp);
                // The minimum ratio goes in the byte slot right after the maximum, at offsets 224
                // and 225 of block 6.
                byte[] bTemp2 = BitConverter.GetBytes((int)RatioList[0]);
                DCHU.WriteAppSettings(6, 225, 1, bTemp2);
                temp += "Core ratio max=" + ((int)RatioList[RatioList.Count - 1]).ToString() + ", min=" + ((int)RatioList[0]).ToString() + "\r\n";

                // Block 6 offsets 226, 228, 230 and 232 hold turbo_max, turbo_min,
                // memory_speed_max and reference. Each slot is two apart, matching the length 2
                // passed with it.
                bTemp = BitConverter.GetBytes(m.turbo_max);
                DCHU.WriteAppSettings(6, 226, 2, bTemp);
                temp += "turbo_max=" + m.turbo_max.ToString() + "\r\n";

                bTemp = BitConverter.GetBytes(m.turbo_min);
                DCHU.WriteAppSettings(6, 228, 2, bTemp);
                temp += "turbo_min=" + m.turbo_min.ToString() + "\r\n";

                bTemp = BitConverter.GetBytes(m.memory_speed_max);
                DCHU.WriteAppSettings(6, 230, 2, bTemp);
                temp += "memory_speed_max=" + m.memory_speed_max.ToString() + "\r\n";

                // The (int) cast drops any fractional part of reference before conversion, so the
                // buffer is always a four-byte int even though only length 2 is passed.
                bTemp = BitConverter.GetBytes((int)m.reference);
                DCHU.WriteAppSettings(6, 232, 2, bTemp);
                temp += "reference=" + m.reference.ToString() + "\r\n";

                // Default values live in block 6: PL1 at 110, PL2 at 112, PLTime at 114, CPU VR
                // auto at 118, CPU VR at 119, P1 override at 127 and GT voltage at 131. After them
                // come the default ratios at 135–160 and the other-core overrides at 161–209.
                byte[] bTemp3 = new byte[4];
                bTemp3 = BitConverter.GetBytes(m.Default_PL1);
                DCHU.WriteAppSettings(6, 110, 2, bTemp3);
                temp += "Default_PL1=" + m.Default_PL1.ToString() + "\r\n";

                bTemp3 = BitConverter.GetBytes(m.Default_PL2);
                DCHU.WriteAppSettings(6, 112, 2, bTemp3);
                temp += "Default_PL2=" + m.Default_PL2.ToString() + "\r\n";

                bTemp3 = BitConverter.GetBytes(m.Default_PLTime);
                DCHU.WriteAppSettings(6, 114, 4, bTemp3);
                temp += "Default_PLTime=" + m.Default_PLTime.ToString() + "\r\n";

                bTemp3 = BitConverter.GetBytes(m.Default_CPU_VR_Auto);
                DCHU.WriteAppSettings(6, 118, 1, bTemp3);
                temp += "Default_CPU_VR_Auto=" + m.Default_CPU_VR_Auto.ToString() + "\r\n";

                bTemp3 = BitConverter.GetBytes(m.Default_CPU_VR);
                DCHU.WriteAppSettings(6, 119, 4, bTemp3);
                temp += "Default_CPU_VR=" + m.Default_CPU_VR.ToString() + "\r\n";

                // Maps 26 ids, 164–173 then 3500–3515, to block 9 offsets 104 through 204 in steps
                // of 4, in list order. Id 166 is third, so it goes to 104 + 2×4 = 112; id 3500 is
                // eleventh, so it goes to 104 + 10×4 = 144. A key outside these ids matches no
                // case and is logged but not written.
                foreach (var item in m.Default_Core_Voltage_Offset)
                {
                    // The (int) cast drops any fractional part toward zero, so -12.7 is stored as
                    // -12; the log shows this stored value.
                    int value = (int)item.Value;
                    bTemp3 = BitConverter.GetBytes(value);
                    switch (item.Key)
                    {
                        case 164:
                            DCHU.WriteAppSettings(9, 104, 4, bTemp3);
                            break;
                        case 165:
                            DCHU.WriteAppSettings(9, 108, 4, bTemp3);
                            break;
                        case 166:
                            DCHU.WriteAppSettings(9, 112, 4, bTemp3);
                            break;
                        case 167:
                            DCHU.WriteAppSettings(9, 116, 4, bTemp3);
                            break;
                        case 168:
                            DCHU.WriteAppSettings(9, 120, 4, bTemp3);
                            break;
                        case 169:
                            DCHU.WriteAppSettings(9, 124, 4, bTemp3);
                            break;
                        case 170:
                            DCHU.WriteAppSettings(9, 128, 4, bTemp3);
                            break;
                        case 171:
                            DCHU.WriteAppSettings(9, 132, 4, bTemp3);
                            break;
                        case 172:
                            DCHU.WriteAppSettings(9, 136, 4, bTemp3);
                            break;
                        case 173:
                            DCHU.WriteAppSettings(9, 140, 4, bTemp3);
                            break;
                        case 3500:
                            DCHU.WriteAppSettings(9, 144, 4, bTemp3);
                            break;
                        case 3501:
                            DCHU.WriteAppSettings(9, 148, 4, bTemp3);
                            break;
                        case 3502:
                            DCHU.WriteAppSettings(9, 152, 4, bTemp3);
                            break;
                        case 3503:
                            DCHU.WriteAppSettings(9, 156, 4, bTemp3);
                            break;
                        case 3504:
                            DCHU.WriteAppSettings(9, 160, 4, bTemp3);
                            break;
                        case 3505:
                            DCHU.WriteAppSettings(9, 164, 4, bTemp3);
                            break;
                        case 3506:
                            DCHU.WriteAppSettings(9, 168, 4, bTemp3);
                            break;
                        case 3507:
                            DCHU.WriteAppSettings(9, 172, 4, bTemp3);
                            break;
                        case 3508:
                            DCHU.WriteAppSettings(9, 176, 4, bTemp3);
                            break;
                        case 3509:
                            DCHU.WriteAppSettings(9, 180, 4, bTemp3);
                            break;
                        case 3510:
                            DCHU.WriteAppSettings(9, 184, 4, bTemp3);
                            break;
                        case 3511:
                            DCHU.WriteAppSettings(9, 188, 4, bTemp3);
                            break;
                        case 3512:
                            DCHU.WriteAppSettings(9, 192, 4, bTemp3);
                            break;
                        case 3513:
                            DCHU.WriteAppSettings(9, 196, 4, bTemp3);
                            break;
                        case 3514:
                            DCHU.WriteAppSettings(9, 200, 4, bTemp3);
                            break;
                        case 3515:
                            DCHU.WriteAppSettings(9, 204, 4, bTemp3);
                            break;
                    }
                    // This report line is added for every entry, including keys that matched no
                    // case in the switch.
                    temp += "Default_Core_Voltage_Offset, id=" + item.Key.ToString() + ", value=" + value.ToString() + "\r\n";
                }

                // The default P1 override is the base that the other-core override entries below
                // are reported against.
                bTemp3 = BitConverter.GetBytes(m.Default_P1_Voltage_Override);
                DCHU.WriteAppSettings(6, 127, 4, bTemp3);
                temp += "Default_P1_Voltage_Override=" + m.Default_P1_Voltage_Override.ToString() + "\r\n";

                // Maps 25 ids, 141–149 then 2500–2515, to block 6 offsets 161 through 209 in steps
                // of 2. For example, 2500 is the tenth id, so it goes to 161 + 9×2 = 179. The raw
                // two-byte value is stored, not the computed voltage shown in the log.
                foreach (var item in m.Default_Other_Cores_Voltage_Override)
                {
                    short value2 = item.Value;
                    bTemp3 = BitConverter.GetBytes(item.Value);
                    switch (item.Key)
                    {
                        case 141:
                            DCHU.WriteAppSettings(6, 161, 2, bTemp3);
                            break;
                        case 142:
                            DCHU.WriteAppSettings(6, 163, 2, bTemp3);
                            break;
                        case 143:
                            DCHU.WriteAppSettings(6, 165, 2, bTemp3);
                            break;
                        case 144:
                            DCHU.WriteAppSettings(6, 167, 2, bTemp3);
                            break;
                        case 145:
                            DCHU.WriteAppSettings(6, 169, 2, bTemp3);
                            break;
                        case 146:
                            DCHU.WriteAppSettings(6, 171, 2, bTemp3);
                            break;
                        case 147:
                            DCHU.WriteAppSettings(6, 173, 2, bTemp3);
                            break;
                        case 148:
                            DCHU.WriteAppSettings(6, 175, 2, bTemp3);
                            break;
                        case 149:
                            DCHU.WriteAppSettings(6, 177, 2, bTemp3);
                            break;
                        case 2500:
                            DCHU.WriteAppSettings(6, 179, 2, bTemp3);
                            break;
                        case 2501:
                            DCHU.WriteAppSettings(6, 181, 2, bTemp3);
                            break;
                        case 2502:
                            DCHU.WriteAppSettings(6, 183, 2, bTemp3);
                            break;
                        case 2503:
                            DCHU.WriteAppSettings(6, 185, 2, bTemp3);
                            break;
                        case 2504:
                            DCHU.WriteAppSettings(6, 187, 2, bTemp3);
                            break;
                        case 2505:
                            DCHU.WriteAppSettings(6, 189, 2, bTemp3);
                            break;
                        case 2506:
                            DCHU.WriteAppSettings(6, 191, 2, bTemp3);
                            break;
                        case 2507:
                            DCHU.WriteAppSettings(6, 193, 2, bTemp3);
                            break;
                        case 2508:
                            DCHU.WriteAppSettings(6, 195, 2, bTemp3);
                            break;
                        case 2509:
                            DCHU.WriteAppSettings(6, 197, 2, bTemp3);
                            break;
                        case 2510:
                            DCHU.WriteAppSettings(6, 199, 2, bTemp3);
                            break;
                        case 2511:
                            DCHU.WriteAppSettings(6, 201, 2, bTemp3);
                            break;
                        case 2512:
                            DCHU.WriteAppSettings(6, 203, 2, bTemp3);
                            break;
                        case 2513:
                            DCHU.WriteAppSettings(6, 205, 2, bTemp3);
                            break;
                        case 2514:
                            DCHU.WriteAppSettings(6, 207, 2, bTemp3);
                            break;
                        case 2515:
                            DCHU.WriteAppSettings(6, 209, 2, bTemp3);
                            break;
                    }
                    // The logged figure is the default P1 override minus the stored value read as
                    // thousandths. With a P1 override of 1.2 and a stored 50, it logs 1.2 − 0.05 =
                    // 1.15.
                    temp += "Default_Voltage_Override, id=" + item.Key.ToString() + ", value=" + (m.Default_P1_Voltage_Override - (float)(value2 / 1000.0)).ToString() + "\r\n";
                }

                // The GT voltage default occupies offset 131, just before the default ratio bytes
                // begin at 135.
                bTemp3 = BitConverter.GetBytes(m.Default_Voltage_GT);
                DCHU.WriteAppSettings(6, 131, 4, bTemp3);
                temp += "Default_Voltage_GT=" + m.Default_Voltage_GT.ToString() + "\r\n";

                // Maps 26 ids, 29–32, 42, 43, 96, 97, 107, 108 and 4500–4515, to one byte each at
                // block 6 offsets 135 through 160 in list order. Id 42 is fifth, so it goes to
                // 139; id 4500 is eleventh, so it goes to 145. Unlisted keys are only logged.
                foreach (var item in m.Default_Ratio)
                {
                    // The value is converted to a four-byte uint, but only length 1 is passed with
                    // it. On a little-endian machine the leading byte is the low-order one, so a
                    // ratio of 52 arrives as 52, while 300 would not fit.
                    uint value3 = (uint)item.Value;
                    bTemp3 = BitConverter.GetBytes(value3);
                    switch (item.Key)
                    {
                        case 29:
                            DCHU.WriteAppSettings(6, 135, 1, bTemp3);
                            break;
                        case 30:
                            DCHU.WriteAppSettings(6, 136, 1, bTemp3);
                            break;
                        case 31:
                            DCHU.WriteAppSettings(6, 137, 1, bTemp3);
                            break;
                        case 32:
                            DCHU.WriteAppSettings(6, 138, 1, bTemp3);
                            break;
                        case 42:
                            DCHU.WriteAppSettings(6, 139, 1, bTemp3);
                            break;
                        case 43:
                            DCHU.WriteAppSettings(6, 140, 1, bTemp3);
                            break;
                        case 96:
                            DCHU.WriteAppSettings(6, 141, 1, bTemp3);
                            break;
                        case 97:
                            DCHU.WriteAppSettings(6, 142, 1, bTemp3);
                            break;
                        case 107:
                            DCHU.WriteAppSettings(6, 143, 1, bTemp3);
                            break;
                        case 108:
                            DCHU.WriteAppSettings(6, 144, 1, bTemp3);
                            break;
                        case 4500:
                            DCHU.WriteAppSettings(6, 145, 1, bTemp3);
                            break;
                        case 4501:
                            DCHU.WriteAppSettings(6, 146, 1, bTemp3);
                            break;
                        case 4502:
                            DCHU.WriteAppSettings(6, 147, 1, bTemp3);
                            break;
                        case 4503:
                            DCHU.WriteAppSettings(6, 148, 1, bTemp3);
                            break;
                        case 4504:
                            DCHU.WriteAppSettings(6, 149, 1, bTemp3);
                            break;
                        case 4505:
                            DCHU.WriteAppSettings(6, 150, 1, bTemp3);
                            break;
                        case 4506:
                            DCHU.WriteAppSettings(6, 151, 1, bTemp3);
                            break;
                        case 4507:
                            DCHU.WriteAppSettings(6, 152, 1, bTemp3);
                            break;
                        case 4508:
                            DCHU.WriteAppSettings(6, 153, 1, bTemp3);
                            break;
                        case 4509:
                            DCHU.WriteAppSettings(6, 154, 1, bTemp3);
                            break;
                        case 4510:
                            DCHU.WriteAppSettings(6, 155, 1, bTemp3);
                            break;
                        case 4511:
                            DCHU.WriteAppSettings(6, 156, 1, bTemp3);
                            break;
                        case 4512:
                            DCHU.WriteAppSettings(6, 157, 1, bTemp3);
                            break;
                        case 4513:
                            DCHU.WriteAppSettings(6, 158, 1, bTemp3);
                            break;
                        case 4514:
                            DCHU.WriteAppSettings(6, 159, 1, bTemp3);
                            break;
                        case 4515:
                            DCHU.WriteAppSettings(6, 160, 1, bTemp3);
                            break;
                    }
                    temp += "Default_Ratio, id=" + item.Key.ToString() + "value=" + value3.ToString() + "\r\n";
                }

                // Current values use lower offsets of block 6: PL1 at 33, PL2 at 37, PLTime at 41,
                // CPU VR at 49 and CPU VR auto at 74. The writes run in the order PL1, PLTime,
                // PL2, which differs from their offset order.
                bTemp = BitConverter.GetBytes(m.Current_PL1);
                // This call passes a reference to the first byte of the GetBytes buffer instead of
                // the array; the length argument still says how many bytes belong to the value.
                DCHU.WriteAppSettings(6, 33, 4, ref bTemp[0]);
                temp += "Current_PL1=" + m.Current_PL1.ToString() + "\r\n";
                bTemp = BitConverter.GetBytes(m.Current_PLTime);
                DCHU.WriteAppSettings(6, 41, 4, ref bTemp[0]);
                temp += "Current_PLTime=" + m.Current_PLTime.ToString() + "\r\n";
                bTemp = BitConverter.GetBytes(m.Current_PL2);
                DCHU.WriteAppSettings(6, 37, 4, ref bTemp[0]);
                temp += "Current_PL2=" + m.Current_PL2.ToString() + "\r\n";
                bTemp = BitConverter.GetBytes(m.Current_CPU_VR_Auto);
                DCHU.WriteAppSettings(6, 74, 1, ref bTemp[0]);
                temp += "Current_CPU_VR_Auto=" + m.Current_CPU_VR_Auto.ToString() + "\r\n";
                bTemp = BitConverter.GetBytes(m.Current_CPU_VR);
                DCHU.WriteAppSettings(6, 49, 4, ref bTemp[0]);
                temp += "Current_CPU_VR=" + m.Current_CPU_VR.ToString() + "\r\n";

                // Uses the same 26 ids as the default offsets, but at block 9 offsets 0 through
                // 100 in steps of 4. Each id's default therefore sits exactly 104 bytes after its
                // current value: id 3500 has its current value at 40 and its default at 144.
                foreach (var item in m.Current_Cores_Voltage_Offset)
                {
                    int value4 = (int)item.Value;
                    bTemp = BitConverter.GetBytes(value4);
                    switch (item.Key)
                    {
                        case 164:
                            DCHU.WriteAppSettings(9, 0, 4, bTemp);
                            break;
                        case 165:
                            DCHU.WriteAppSettings(9, 4, 4, bTemp);
                            break;
                        case 166:
                            DCHU.WriteAppSettings(9, 8, 4, bTemp);
                            break;
                        case 167:
                            DCHU.WriteAppSettings(9, 12, 4, bTemp);
                            break;
                        case 168:
                            DCHU.WriteAppSettings(9, 16, 4, bTemp);
                            break;
                        case 169:
                            DCHU.WriteAppSettings(9, 20, 4, bTemp);
                            break;
                        case 170:
                            DCHU.WriteAppSettings(9, 24, 4, bTemp);
                            break;
                        case 171:
                            DCHU.WriteAppSettings(9, 28, 4, bTemp);
                            break;
                        case 172:
                            DCHU.WriteAppSettings(9, 32, 4, bTemp);
                            break;
                        case 173:
                            DCHU.WriteAppSettings(9, 36, 4, bTemp);
                            break;
                        case 3500:
                            DCHU.WriteAppSettings(9, 40, 4, bTemp);
                            break;
                        case 3501:
                            DCHU.WriteAppSettings(9, 44, 4, bTemp);
                            break;
                        case 3502:
                            DCHU.WriteAppSettings(9, 48, 4, bTemp);
                            break;
                        case 3503:
                            DCHU.WriteAppSettings(9, 52, 4, bTemp);
                            break;
                        case 3504:
                            DCHU.WriteAppSettings(9, 56, 4, bTemp);
                            break;
                        case 3505:
                            DCHU.WriteAppSettings(9, 60, 4, bTemp);
                            break;
                        case 3506:
                            DCHU.WriteAppSettings(9, 64, 4, bTemp);
                            break;
                        case 3507:
                            DCHU.WriteAppSettings(9, 68, 4, bTemp);
                            break;
                        case 3508:
                            DCHU.WriteAppSettings(9, 72, 4, bTemp);
                            break;
                        case 3509:
                            DCHU.WriteAppSettings(9, 76, 4, bTemp);
                            break;
                        case 3510:
                            DCHU.WriteAppSettings(9, 80, 4, bTemp);
                            break;
                        case 3511:
                            DCHU.WriteAppSettings(9, 84, 4, bTemp);
                            break;
                        case 3512:
                            DCHU.WriteAppSettings(9, 88, 4, bTemp);
                            break;
                        case 3513:
                            DCHU.WriteAppSettings(9, 92, 4, bTemp);
                            break;
                        case 3514:
                            DCHU.WriteAppSettings(9, 96, 4, bTemp);
                            break;
                        case 3515:
                            DCHU.WriteAppSettings(9, 100, 4, bTemp);
                            break;
                    }
                    temp += "Current_Cores_Voltage_Offset, id=" + item.Key.ToString() + ", value=" + value4.ToString() + "\r\n";
                }

                // The current P1 override at offset 65 is the base for the current other-core
                // override report lines below.
                bTemp = BitConverter.GetBytes(m.Current_P1_Voltage_Override);
                DCHU.WriteAppSettings(6, 65, 4, bTemp);
                temp += "Current_P1_Voltage_Override=" + m.Current_P1_Voltage_Override.ToString() + "\r\n";

                // Ids 142–149 and 2500–2515 map to block 9 offsets 208 through 254 in steps of 2.
                // For example, 2500 is the ninth of these, so it goes to 208 + 8×2 = 224. Id 141
                // instead goes to block 6 offset 211, the two-byte slot right after the last
                // default override at 209.
                foreach (var item in m.Current_Other_Cores_Voltage_Override)
                {
                    short value5 = item.Value;
                    bTemp3 = BitConverter.GetBytes(item.Value);
                    switch (item.Key)
                    {
                        case 141:
                            DCHU.WriteAppSettings(6, 211, 2, bTemp3);
                            break;
                        case 142:
                            DCHU.WriteAppSettings(9, 208, 2, bTemp3);
                            break;
                        case 143:
                            DCHU.WriteAppSettings(9, 210, 2, bTemp3);
                            break;
                        case 144:
                            DCHU.WriteAppSettings(9, 212, 2, bTemp3);
                            break;
                        case 145:
                            DCHU.WriteAppSettings(9, 214, 2, bTemp3);
                            break;
                        case 146:
                            DCHU.WriteAppSettings(9, 216, 2, bTemp3);
                            break;
                        case 147:
                            DCHU.WriteAppSettings(9, 218, 2, bTemp3);
                            break;
                        case 148:
                            DCHU.WriteAppSettings(9, 220, 2, bTemp3);
                            break;
                        case 149:
                            DCHU.WriteAppSettings(9, 222, 2, bTemp3);
                            break;
                        case 2500:
                            DCHU.WriteAppSettings(9, 224, 2, bTemp3);
                            break;
                        case 2501:
                            DCHU.WriteAppSettings(9, 226, 2, bTemp3);
                            break;
                        case 2502:
                            DCHU.WriteAppSettings(9, 228, 2, bTemp3);
                            break;
                        case 2503:
                            DCHU.WriteAppSettings(9, 230, 2, bTemp3);
                            break;
                        case 2504:
                            DCHU.WriteAppSettings(9, 232, 2, bTemp3);
                            break;
                        case 2505:
                            DCHU.WriteAppSettings(9, 234, 2, bTemp3);
                            break;
                        case 2506:
                            DCHU.WriteAppSettings(9, 236, 2, bTemp3);
                            break;
                        case 2507:
                            DCHU.WriteAppSettings(9, 238, 2, bTemp3);
                            break;
                        case 2508:
                            DCHU.WriteAppSettings(9, 240, 2, bTemp3);
                            break;
                        case 2509:
                            DCHU.WriteAppSettings(9, 242, 2, bTemp3);
                            break;
                        case 2510:
                            DCHU.WriteAppSettings(9, 244, 2, bTemp3);
                            break;
                        case 2511:
                            DCHU.WriteAppSettings(9, 246, 2, bTemp3);
                            break;
                        case 2512:
                            DCHU.WriteAppSettings(9, 248, 2, bTemp3);
                            break;
                        case 2513:
                            DCHU.WriteAppSettings(9, 250, 2, bTemp3);
                            break;
                        case 2514:
                            DCHU.WriteAppSettings(9, 252, 2, bTemp3);
                            break;
                        case 2515:
                            DCHU.WriteAppSettings(9, 254, 2, bTemp3);
                            break;
                    }
                    // As with the defaults, the log shows the current P1 override minus the stored
                    // thousandths. A P1 override of 1.1 with a stored 25 logs 1.075.
                    temp += "Current_Other_Cores_Voltage_Override, id=" + item.Key.ToString() + ", value=" + (m.Current_P1_Voltage_Override - (float)(value5 / 1000.0)).ToString() + "\r\n";
                }

                // The current GT voltage at 69 sits in the gap between the eighth and ninth
                // current ratio bytes, alongside P1 override at 65 and CPU VR auto at 74.
                bTemp = BitConverter.GetBytes(m.Current_Voltage_GT);
                DCHU.WriteAppSettings(6, 69, 4, ref bTemp[0]);
                temp += "Current_Voltage_GT=" + m.Current_Voltage_GT.ToString() + "\r\n";

                // The first eight ids, 29 through 97, map to block 6 bytes 53–60. The remaining
                // eighteen, 107, 108 and 4500–4515, map to 75–92, so 107 goes to 75 and 4500 to
                // 77. Offsets 61–74 are skipped because they hold other current values written
                // elsewhere in this method.
                foreach (var item in m.Current_Ratio)
                {
                    // As with the default ratios, only one byte is written from the four-byte uint
                    // buffer, so values must fit in 0–255 to be carried unchanged.
                    uint value6 = (uint)item.Value;
                    bTemp = BitConverter.GetBytes(value6);
                    switch (item.Key)
                    {
                        case 29:
                            DCHU.WriteAppSettings(6, 53, 1, ref bTemp[0]);
                            break;
                        case 30:
                            DCHU.WriteAppSettings(6, 54, 1, ref bTemp[0]);
                            break;
                        case 31:
                            DCHU.WriteAppSettings(6, 55, 1, ref bTemp[0]);
                            break;
                        case 32:
                            DCHU.WriteAppSettings(6, 56, 1, ref bTemp[0]);
                            break;
                        case 42:
                            DCHU.WriteAppSettings(6, 57, 1, ref bTemp[0]);
                            break;
                        case 43:
                            DCHU.WriteAppSettings(6, 58, 1, ref bTemp[0]);
                            break;
                        case 96:
                            DCHU.WriteAppSettings(6, 59, 1, ref bTemp[0]);
                            break;
                        case 97:
                            DCHU.WriteAppSettings(6, 60, 1, ref bTemp[0]);
                            break;
                        case 107:
                            DCHU.WriteAppSettings(6, 75, 1, ref bTemp[0]);
                            break;
                        case 108:
                            DCHU.WriteAppSettings(6, 76, 1, ref bTemp[0]);
                            break;
                        case 4500:
                            DCHU.WriteAppSettings(6, 77, 1, ref bTemp[0]);
                            break;
                        case 4501:
                            DCHU.WriteAppSettings(6, 78, 1, ref bTemp[0]);
                            break;
                        case 4502:
                            DCHU.WriteAppSettings(6, 79, 1, ref bTemp[0]);
                            break;
                        case 4503:
                            DCHU.WriteAppSettings(6, 80, 1, ref bTemp[0]);
                            break;
                        case 4504:
                            DCHU.WriteAppSettings(6, 81, 1, ref bTemp[0]);
                            break;
                        case 4505:
                            DCHU.WriteAppSettings(6, 82, 1, ref bTemp[0]);
                            break;
                        case 4506:
                            DCHU.WriteAppSettings(6, 83, 1, ref bTemp[0]);
                            break;
                        case 4507:
                            DCHU.WriteAppSettings(6, 84, 1, ref bTemp[0]);
                            break;
                        case 4508:
                            DCHU.WriteAppSettings(6, 85, 1, ref bTemp[0]);
                            break;
                        case 4509:
                            DCHU.WriteAppSettings(6, 86, 1, ref bTemp[0]);
                            break;
                        case 4510:
                            DCHU.WriteAppSettings(6, 87, 1, ref bTemp[0]);
                            break;
                        case 4511:
                            DCHU.WriteAppSettings(6, 88, 1, ref bTemp[0]);
                            break;
                        case 4512:
                            DCHU.WriteAppSettings(6, 89, 1, ref bTemp[0]);
                            break;
                        case 4513:
                            DCHU.WriteAppSettings(6, 90, 1, ref bTemp[0]);
                            break;
                        case 4514:
                            DCHU.WriteAppSettings(6, 91, 1, ref bTemp[0]);
                            break;
                        case 4515:
                            DCHU.WriteAppSettings(6, 92, 1, ref bTemp[0]);
                            break;
                    }
                    temp += "Current_Ratio, id=" + item.Key.ToString() + ", value=" + value6.ToString() + "\r\n";
                }

                // Reached only when nothing above threw; on an exception the accumulated report is
                // discarded and only the exception message is logged.
                DebugLog.WriteDbgLog2Outlog(temp);

                // Assigned last, so the rest of the class sees the model only after every value
                // has been read and published.
                GlobalOCModel = m;
            }
			catch (Exception ex)
			{
                // Only ex.Message is logged, without a stack trace. Writes issued before the
                // exception are not undone here.
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadingDataFromXTU exp=" + ex.Message);
                return false;
            }
            // Success means every step above ran; it does not confirm that every collection key
            // matched a slot.
            return true;
        }
    }
}
