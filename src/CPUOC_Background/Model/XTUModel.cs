/*
 * Gathers CPU and memory tuning data for a background overclocking helper. It combines the Intel
 * XTU SDK's service info, tuning controls and monitors with firmware buffers read through DCHU, a
 * WMI memory query, a PowerShell CIM query and a Windows processor performance counter. The
 * constructor loads the SDK lists and the CPU counter, and Reset re-queries them after resetting
 * the SDK objects. Defaults pass through a chain of fields: Read_package_WMI18 decodes a firmware
 * package into the *_From_WMI18 fields, Read_Value_FromXTU reads SDK defaults into *_From_XTU and
 * Default_Ratio, Sorting_Default_Info picks one value per setting into Default_*, and
 * Sorting_Current_Info fills Current_* from live DCHU reads or from those defaults.
 * Read_PerSecondInfo refreshes the *_Per_Second fields, and Write_XTU applies one control value
 * through the SDK.
 */
using ConsoleCPUOC_Background;
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Monitoring;
using Intel.Overclocking.SDK.ServiceInfo;
using Intel.Overclocking.SDK.Tuning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Management.Automation;
using System.Management;
using System.ServiceProcess;
using System.Diagnostics.Eventing.Reader;
using System.Threading;

namespace CPUOC_Background.Model
{
    /// <summary>
    /// Holds SDK handles, decoded firmware defaults and derived default, current and per-second
    /// values as public fields, so callers read results straight from the fields after calling the
    /// loading methods. Nothing here guards against concurrent calls, and the dictionaries are
    /// filled with Add, so each loading step is meant to run once per instance.
    /// </summary>
    class XTUModel
    {
        private CounterSample oldCpuUsageValue;
        private CounterSample newCpuUsageValue;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath); //讀取XTU3設定檔Ratio資訊。

        ServiceInfo serviceInfo;
        public TuningInfo tuningInfo;
        public MonitorInfo monitor;
        public List<ClientTuningControl> TuningControls { get; set; }
        public List<ClientSystemInfoItem> NewServiceInfo { get; set; }
        public List<ServiceInfoData> ServiceInfo { get; set; }
        public List<ClientMonitor> MonitorControls { get; set; }
        /// <summary>
        /// SDK singleton used for Reset and for applying values in Write_XTU; the constructor only
        /// logs if it is null, so a null here surfaces later as a NullReferenceException in those
        /// methods.
        /// </summary>
        public ITuningLibrary SetTuning = TuningLibrary.Instance;
        private IServiceInfoLibrary serviceInfoLibrary = ServiceInfoLibrary.Instance;

        /// <summary>
        /// Filled only by GetMemoryInfo: Capacity is the summed size in MB of the matching modules,
        /// Manufacturer is taken from the last matching module seen, and Speed is the highest Speed
        /// reported among them.
        /// </summary>
        public struct GarneliaMemory
        {
            public ulong Capacity;
            public string Manufacturer;
            public int Speed;
        }

        GarneliaMemory MyGarneliaMemory;
        public MemoryData myMemoryData;
        /// <summary>
        /// Only size is assigned in this class, by GetMemoryInfo, as a GB string such as "16" or
        /// "15.5"; the other members keep their default values unless set from outside.
        /// </summary>
        public struct MemoryData
        {
            public ushort version;
            public ushort Voltage_Uint;
            public ushort Memory_Current_Voltage;
            public ushort Memory_Default_Voltage;
            public List<ushort> Memory_Voltage_Support_Value;
            public XMP[] Memory_XMP_Profile;
            public string size;
            public int speed_max;
            public int current_freq_speed;
            public int Current_usage;
        }


        /// <summary>
        /// One profile decoded by Read_package_WMI18 from twelve consecutive little-endian 16-bit
        /// words; every member is stored as uint even though each source value fits in 16 bits.
        /// </summary>
        public struct XMP
        {
            public uint tCL;
            public uint tRCD_tRP;
            public uint tRAS;
            public uint tCWL;
            public uint tFAW;
            public uint tREFI;
            public uint tRFC;
            public uint tRRD;
            public uint tRTP;
            public uint tWR;
            public uint tWTR;
            public uint tVoltage;
        }
        /// <summary>
        /// Created and replaced by InitialiseCPUCounter, which disposes the previous instance
        /// first; Read_PerSecondInfo samples it once per call.
        /// </summary>
        PerformanceCounter cpuCounter;
        PerformanceCounter ramCounter;

        //共用設定
        public string model_name;
        /// <summary>
        /// Set by Read_Value_FromXTU as reference × non-turbo ratio, or from the CIM clock speed
        /// rounded down to hundreds when control 0 is missing.
        /// </summary>
        public int turbo_min;
        /// <summary>
        /// Set by Read_Value_FromXTU only when control 29 exists, as reference × the chosen default
        /// ratio, e.g. 100 × 47 = 4700.
        /// </summary>
        public int turbo_max;
        public int memory_speed_max;
        /// <summary>
        /// Per-ratio multiplier taken from control 1 or monitor 15; Read_Value_FromXTU forces it to
        /// 100 when it is still zero, and because it is a field, a value from an earlier run stays
        /// if neither source exists.
        /// </summary>
        public decimal reference;

        private ushort Memory_Version_From_WMI18;               //回饋記憶體裝了幾格
        private ushort Memory_Voltage_Uint_From_WMI18;          //回饋記憶體電壓單位      
        private ushort Memory_Current_Voltage_From_WMI18;       //回饋記憶體當下的支援電壓
        private ushort Memory_Default_Voltage_From_WMI18;       //回饋記憶體出廠預設支援電壓
        private List<ushort> Memory_Voltage_Support_Value_From_WMI18;    //回饋記憶體可調的電壓支援範圍

        /// <summary>
        /// Four profiles decoded from fixed offsets of the firmware package; a zero voltage word is
        /// stored as 1200 instead.
        /// </summary>
        private XMP[] Memory_XMP_Profile_From_WMI18;

        /// <summary>
        /// Firmware defaults decoded by Read_package_WMI18; zero doubles as "not supplied", and
        /// Sorting_Default_Info then falls back to the matching *_From_XTU value for most of them.
        /// </summary>
        private int PL1_Default_From_WMI18;
        private int PL2_Default_From_WMI18;
        private int CPU_default_voltage_offset_From_WMI18;
        private int CPU_default_voltage_GT_offset_From_WMI18;
        private uint PLTime_Default_From_WMI18;
        private uint VR_Default_From_WMI18;
        /// <summary>
        /// Becomes true only when the 32-bit VR word in the firmware package is all ones
        /// (UInt32.MaxValue); it is never set back to false.
        /// </summary>
        private bool Default_VRAuto_From_WMI18 = false;
        /// <summary>
        /// Ten per-ratio bytes from the firmware package, mapped in order onto controls 29, 30, 31,
        /// 32, 42, 43, 96, 97, 107 and 108 by Read_Value_FromXTU; a zero byte means the SDK value
        /// is used for that control.
        /// </summary>
        private uint default_Ratio1_From_WMI18;
        private uint default_Ratio2_From_WMI18;
        private uint default_Ratio3_From_WMI18;
        private uint default_Ratio4_From_WMI18;
        private uint default_Ratio5_From_WMI18;
        private uint default_Ratio6_From_WMI18;
        private uint default_Ratio7_From_WMI18;
        private uint default_Ratio8_From_WMI18;
        private uint default_Ratio9_From_WMI18;
        private uint default_Ratio10_From_WMI18;
        /// <summary>
        /// Defaults read from the SDK controls by Read_Value_FromXTU; they stay zero or false when
        /// the matching control is absent.
        /// </summary>
        public int PL1_Min_From_XTU;
        public int PL1_Default_From_XTU;
        public float PLTime_Default_From_XTU;
        public int PL2_Default_From_XTU;
        public bool CPU_VR_Auto_Default_From_XTU = false;
        public int CPU_VR_Default_From_XTU;
        public float Voltage_Override_Default_From_XTU;

        public int Default_PL1;                         //處理後的CPU预设值Ｌ１
        public float Default_PLTime;                    //處理後的CPU预设值PL時間
        public int Default_PL2;                         //處理後的CPU预设值Ｌ２
        public bool Default_CPU_VR_Auto = false;        //處理後的CPU预设值VR是否自動
        public int Default_CPU_VR;                      //處理後的CPU预设值VR
        public int Default_Voltage_Offset;              //處理後的CPU预设值抵電壓偏移
        public float Default_Voltage_Override;          //處理後的CPU预设值高電壓偏移
        public int Default_Voltage_GT;                  //處理後的CPU预设值核顯電壓

        public int Current_PL1;                        //處理後的CPU目前正在跑的值Ｌ１
        public float Current_PLTime;                   //處理後的CPU目前正在跑的值PL時間
        public int Current_PL2;                        //處理後的CPU目前正在跑的值Ｌ２
        public bool Current_CPU_VR_Auto;               //處理後的CPU目前正在跑的值VR是否自動
        public int Current_CPU_VR;                     //處理後的CPU目前正在跑的值VR
        public int Current_Voltage_Offset;             //處理後的CPU目前正在跑的值抵電壓偏移
        public float Current_Voltage_Override;         //處理後的CPU目前正在跑的值高電壓偏移
        public int Current_Voltage_GT;                 //處理後的CPU目前正在跑的值核顯電壓

        public Dictionary<decimal, decimal> Default_Ratio = new Dictionary<decimal, decimal>(); //控制器定義的各核倍頻預設值 key為控制器ID
        public Dictionary<decimal, decimal> Current_Ratio = new Dictionary<decimal, decimal>();//控制器定義的各核倍頻目前正在跑的值 key為控制器ID

        public int CPU_Frequency_Per_Second = 0;   // CPU當前平均頻率
        public string Voltage_Per_Second = "";           // CPU當前平均電壓
        public int Temperature_Per_Second = 0;    // CPU當前溫度
        public int CPU_Usage_Per_Second = 0;     // CPU當前核心平均Usage
        public int Memory_Frequency_Per_Second = 0;    // 記憶體當前平均頻率

        /// <summary>
        /// Loads the SDK service info, tuning controls and monitors, then creates the CPU usage
        /// counter. Failures to obtain a list are only logged, so a null list makes later lookups
        /// such as Read_Value_FromXTU, Write_XTU or GetSdkVersion throw instead.
        /// </summary>
        public XTUModel()
        {
            if (SetTuning == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC_BG, SetTuning == null");
            }

            serviceInfo = new ServiceInfo();
            ServiceInfo = serviceInfo.GetServiceInfoList();
            if (ServiceInfo == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC_BG, ServiceInfo == null");
            }

            tuningInfo = new TuningInfo();
            if (tuningInfo == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC_BG, tuningInfo == null");
            }

            TuningControls = tuningInfo.GetAvailableControls();
            if (TuningControls == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC_BG, TuningControls == null");
            }


            monitor = new MonitorInfo();
            MonitorControls = monitor.GetAvailableMonitors();
            if (MonitorControls == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC, MonitorControls == null");
            }
            InitialiseCPUCounter();
        }

        /// <summary>
        /// Resets all four SDK objects before re-querying, so the lists reflect the SDK's state
        /// after the reset; the CPU counter, the ratio dictionaries and every decoded field keep
        /// their previous values.
        /// </summary>
        public void Reset()
        {
            SetTuning.Reset();
            serviceInfo.Reset();
            tuningInfo.Reset();
            monitor.Reset();

            ServiceInfo = serviceInfo.GetServiceInfoList();
            if (ServiceInfo == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC_BG, ServiceInfo == null");
            }

            TuningControls = tuningInfo.GetAvailableControls();
            if (TuningControls == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC_BG, TuningControls == null");
            }

            MonitorControls = monitor.GetAvailableMonitors();
            if (MonitorControls == null)
            {
                DebugLog.WriteDbgLog2Outlog($"CPUOC, MonitorControls == null");
            }
        }

        /// <summary>
        /// Recreates the CPU usage counter; the next NextValue on a fresh "% Processor Time"
        /// counter returns 0, because a rate counter needs two samples.
        /// </summary>
        public void Initial()
        {
            InitialiseCPUCounter();
        }

        public List<string> GetPlatformCompatibilityIssues()
        {
            return serviceInfoLibrary.ListPlatformCompatibilityIssues();
        }


        /// <summary>
        /// Disposes any previous counter before replacing it, so repeated calls do not leak
        /// handles; the counter is opened read-only for the total of all processors.
        /// </summary>
        public PerformanceCounter InitialiseCPUCounter()
        {
            cpuCounter?.Dispose();
            cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
            return cpuCounter;
        }

        /// <summary>
        /// Each call returns a new counter that is not stored in the ramCounter field, so the
        /// caller owns it and must dispose it.
        /// </summary>
        public PerformanceCounter InitializeRAMCounter()
        {
            return new PerformanceCounter("Memory", "Available MBytes", true);
        }

        /// <summary>
        /// Sums capacity in MB over the Win32_PhysicalMemory modules with form factor 12 and keeps
        /// their highest speed. For example, two modules of 8589934592 bytes give 8192 + 8192 =
        /// 16384 MB, so size becomes 16384 / 1024 = 16 rounded to two places, formatted "16". Any
        /// exception is logged and swallowed, so the modules summed before the failure are still
        /// stored.
        /// </summary>
        void GetMemoryInfo()
        {
            ulong totalSize = 0;
            // Speed restarts at 0 so that the running maximum below reflects this query only;
            // Manufacturer is not reset and keeps its old value when no module matches.
            MyGarneliaMemory.Speed = 0;

            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection modules = searcher.Get())
                {
                    foreach (ManagementObject mo in modules)
                    {
                        // Unboxing to UInt16 throws if the property is null, which lands in the
                        // catch below and stops the loop.
                        if ((UInt16)mo["FormFactor"] == 12) // 記憶體插槽形狀SODIMM; 9= RIMM; 8 = DIMM;
                        {
                            ulong cap = (ulong)mo["Capacity"];
                            // Converts bytes to MB; integer division drops any remainder below 1
                            // MB.
                            cap /= 1048576;
                            totalSize += cap;

                            MyGarneliaMemory.Manufacturer = (string)mo["Manufacturer"];
                            int tmp = Convert.ToInt32(mo["Speed"].ToString());  //記憶體的Speed數值有機大機小，取最大者來用
                            // Keeps the larger of the stored and new speed, so modules reporting
                            // different speeds end with the highest one.
                            if (!(tmp < MyGarneliaMemory.Speed))
                                MyGarneliaMemory.Speed = tmp;
                        }
                        // Each module object is disposed explicitly, because the collection's
                        // disposal alone does not release the ManagementObject instances handed
                        // out by the enumeration.
                        mo.Dispose();
                    }
                }
            }
            catch (Exception excption)
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, GetMemoryInfo excption = {excption.Message}");
            }

            MyGarneliaMemory.Capacity = totalSize;
            // Math.Round rounds to two places, and the "#0.##" format then drops trailing zeros,
            // e.g. 12288 MB gives "12" and 15872 MB gives "15.5".
            myMemoryData.size = Math.Round(totalSize / 1024.00, 2).ToString("#0.##");
        }

        /// <summary>
        /// Fills a 256-byte buffer from DCHU package 18 and decodes fixed little-endian fields into
        /// the *_From_WMI18 fields. Multi-byte values are assembled with the low byte at the lower
        /// offset. Only IOException is caught, and it is rethrown after logging, so callers see the
        /// failure; other exceptions pass through without logging.
        /// </summary>
        private void Read_package_WMI18()
        {
            string message = "";

            uint hx = 0;   // temp
            try
            {
                byte[] WMI_Buffer = new byte[256];
                // The buffer is passed by reference to its first element, so the native side
                // writes into the whole array; it must stay at 256 bytes because the decoding
                // below reads offsets up to 0xE0.
                DCHU.GetDCHU_Data_Buffer(18, ref WMI_Buffer[0]);              

                // Two bytes combine as high << 8 plus low, e.g. bytes 0x02, 0x00 at offsets 0 and
                // 1 give 2.
                Memory_Version_From_WMI18 = (ushort)((WMI_Buffer[0x01] << 8) + WMI_Buffer[0x00]);


                // The 32-bit value is scaled down to whole units by magnitude: 45000000 becomes 45
                // and 45000 becomes 45, while 45 is kept; integer division truncates, so 45999999
                // also becomes 45.
                uint temp = ((uint)WMI_Buffer[0x0B] << 24) + ((uint)WMI_Buffer[0x0A] << 16) + ((uint)WMI_Buffer[0x09] << 8) + (WMI_Buffer[0x08]);
                if (temp > 1000000)
                {
                    PL1_Default_From_WMI18 = Convert.ToInt32(temp / 1000000);
                }
                else if (temp > 1000)
                {
                    PL1_Default_From_WMI18 = Convert.ToInt32(temp / 1000);
                }
                else
                {
                    PL1_Default_From_WMI18 = Convert.ToInt32(temp);
                }
                message = message + "CPUOC_BG, Read_package_WMI18, PL1 temp=" + temp.ToString() + ", ocInfo.PL1_Default_From_WMI18=" + PL1_Default_From_WMI18.ToString() + "\r\n";


                // Same four-byte decoding and magnitude scaling as PL1, applied to the next 32-bit
                // field.
                temp = ((uint)WMI_Buffer[0x0F] << 24) + ((uint)WMI_Buffer[0x0E] << 16) + ((uint)WMI_Buffer[0x0D] << 8) + (WMI_Buffer[0x0C]);
                if (temp > 1000000)
                {
                    PL2_Default_From_WMI18 = Convert.ToInt32(temp / 1000000);
                }
                else if (temp > 1000)
                {
                    PL2_Default_From_WMI18 = Convert.ToInt32(temp / 1000);
                }
                else
                {
                    PL2_Default_From_WMI18 = Convert.ToInt32(temp);
                }
                message = message + "CPUOC_BG, Read_package_WMI18, PL2 temp=" + temp.ToString() + ", ocInfo.PL2_Default_From_WMI18=" + PL2_Default_From_WMI18.ToString() + "\r\n";



                Memory_Voltage_Uint_From_WMI18 = (ushort)((WMI_Buffer[0x11] << 8) + WMI_Buffer[0x10]); ;          //回饋記憶體電壓單位
                Memory_Current_Voltage_From_WMI18 = (ushort)((WMI_Buffer[0x13] << 8) + WMI_Buffer[0x12]); ;       //回饋記憶體當下的支援電壓
                Memory_Default_Voltage_From_WMI18 = (ushort)((WMI_Buffer[0x15] << 8) + WMI_Buffer[0x14]); ;       //回饋記憶體出廠預設支援電壓
                Memory_Voltage_Support_Value_From_WMI18 = new List<ushort>();                                     //回饋記憶體可調的電壓支援範圍
                // Reads twelve 16-bit words from offsets 0x16 through 0x2D; zero words are
                // skipped, so the list holds only nonzero entries in buffer order and may be
                // empty.
                for (int i = 0; i < 24; i += 2)
                {
                    ushort tmp1 = (ushort)((WMI_Buffer[0x17 + i] << 8) + WMI_Buffer[0x16 + i]);
                    if (tmp1 != 0)
                    {
                        Memory_Voltage_Support_Value_From_WMI18.Add(tmp1);
                    }
                }


                Memory_XMP_Profile_From_WMI18 = new XMP[4];
                // Each profile starts 0x20 bytes after the previous one, and its words are read at
                // offset + 0x00 through offset + 0x17.
                int[] OffsetLocation = { 0x30, 0x50, 0x70, 0x90 };
                for (int i = 0; i < 4; i++)
                {
                    int offset = OffsetLocation[i];
                    Memory_XMP_Profile_From_WMI18[i].tCL = (ushort)((WMI_Buffer[0x01 + offset] << 8) + WMI_Buffer[0x00 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tRCD_tRP = (ushort)((WMI_Buffer[0x03 + offset] << 8) + WMI_Buffer[0x02 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tRAS = (ushort)((WMI_Buffer[0x05 + offset] << 8) + WMI_Buffer[0x04 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tCWL = (ushort)((WMI_Buffer[0x07 + offset] << 8) + WMI_Buffer[0x06 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tFAW = (ushort)((WMI_Buffer[0x09 + offset] << 8) + WMI_Buffer[0x08 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tREFI = (ushort)((WMI_Buffer[0x0B + offset] << 8) + WMI_Buffer[0x0A + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tRFC = (ushort)((WMI_Buffer[0x0D + offset] << 8) + WMI_Buffer[0x0C + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tRRD = (ushort)((WMI_Buffer[0x0F + offset] << 8) + WMI_Buffer[0x0E + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tRTP = (ushort)((WMI_Buffer[0x11 + offset] << 8) + WMI_Buffer[0x10 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tWR = (ushort)((WMI_Buffer[0x13 + offset] << 8) + WMI_Buffer[0x12 + offset]);
                    Memory_XMP_Profile_From_WMI18[i].tWTR = (ushort)((WMI_Buffer[0x15 + offset] << 8) + WMI_Buffer[0x14 + offset]);
                    hx = (ushort)((WMI_Buffer[0x17 + offset] << 8) + WMI_Buffer[0x16 + offset]);
                    // A zero voltage word is replaced by 1200 so that the profile never carries a
                    // zero voltage.
                    if (hx == 0) hx = 1200;
                    Memory_XMP_Profile_From_WMI18[i].tVoltage = hx;
                }


                // The top bit of the 16-bit word selects the sign. With 0x80 at 0xB1 and 0x32 at
                // 0xB0, temp is 0x8032, the XOR clears bit 15 and the result is +50. With 0x00 and
                // 0x32, the result is -50.
                temp = ((uint)WMI_Buffer[0xB1] << 8) + (WMI_Buffer[0xB0]);
                if (((WMI_Buffer[0xB1] >> 7) & 0x1) == 0x1)
                {
                    uint xor_temp = temp ^ 0x8000;
                    CPU_default_voltage_offset_From_WMI18 = (int)xor_temp;
                }
                else
                {
                    CPU_default_voltage_offset_From_WMI18 = (int)temp * (-1);
                }

                message = message + "CPUOC_BG, Read_package_WMI18, CPU Volt Offset Default temp=" + temp.ToString() + ", ocInfo.CPU_default_voltage_offset_From_WMI18=" + CPU_default_voltage_offset_From_WMI18.ToString() + "\r\n";

                // The GT word has no sign bit handling; every value is stored negated, e.g. 0x0032
                // becomes -50.
                temp = ((uint)WMI_Buffer[0xB5] << 8) + (WMI_Buffer[0xB4]);
                CPU_default_voltage_GT_offset_From_WMI18 = (int)temp * (-1);    // 抓取出來為負數電壓偏移
                message = message + "CPUOC_BG, Read_package_WMI18, GT Volt Offset Default temp=" + temp.ToString() + ", ocInfo.CPU_default_voltage_GT_offset_From_WMI18=" + CPU_default_voltage_GT_offset_From_WMI18.ToString() + "\r\n";


                // Reads bytes 0xDB and 0xDC as one 16-bit value; 0xDB and 0xDC sit just after the
                // ratio bytes read below.
                temp = ((uint)WMI_Buffer[0xDc] << 8) + (WMI_Buffer[0xDb]);
                PLTime_Default_From_WMI18 = temp;
                message = message + "CPUOC_BG, Read_package_WMI18, PL Time temp=" + temp.ToString() + ", ocInfo.PLTime_Default_From_WMI18=" + PLTime_Default_From_WMI18.ToString() + "\r\n";
                // Four bytes starting at 0xDD form the VR default; all ones (0xFF in each byte) is
                // treated below as the auto setting.
                temp = ((uint)WMI_Buffer[0xE0] << 24) + ((uint)WMI_Buffer[0xDF] << 16) + ((uint)WMI_Buffer[0xDE] << 8) + (WMI_Buffer[0xDD]);
                VR_Default_From_WMI18 = temp;
                message = message + "CPUOC_BG, Read_package_WMI18, VR temp=" + temp.ToString() + ", ocInfo.VR_Default_From_WMI18=" + VR_Default_From_WMI18.ToString() + "\r\n";

                if (VR_Default_From_WMI18 == UInt32.MaxValue) Default_VRAuto_From_WMI18 = true;

                // Each ratio is a single byte. Offset 0xD4 is not read, so the fifth ratio comes
                // from 0xD5.
                default_Ratio1_From_WMI18 = WMI_Buffer[0xD0];

                default_Ratio2_From_WMI18 = WMI_Buffer[0xD1];

                default_Ratio3_From_WMI18 = WMI_Buffer[0xD2];

                default_Ratio4_From_WMI18 = WMI_Buffer[0xD3];

                default_Ratio5_From_WMI18 = WMI_Buffer[0xD5];

                default_Ratio6_From_WMI18 = WMI_Buffer[0xD6];

                default_Ratio7_From_WMI18 = WMI_Buffer[0xD7];

                default_Ratio8_From_WMI18 = WMI_Buffer[0xD8];

                default_Ratio9_From_WMI18 = WMI_Buffer[0xD9];

                default_Ratio10_From_WMI18 = WMI_Buffer[0xDA];

            }
            catch (System.IO.IOException e)
            {
                // Logs only when the exception carries a Source, then rethrows with the original
                // stack trace.
                if (e.Source != null)
                    DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, Read_package_WMI18 IOException: {e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Reads SDK control defaults into the *_From_XTU fields and Default_Ratio, preferring
        /// nonzero firmware ratios decoded earlier by Read_package_WMI18. If that method has not
        /// run, every default_Ratio*_From_WMI18 is zero and all ratios come from the SDK.
        /// Default_Ratio.Add throws ArgumentException for a key already present, so a second call
        /// on the same instance fails unless the dictionary is cleared first. Controls that are
        /// missing are logged and skipped.
        /// </summary>
        void Read_Value_FromXTU()
        {
            decimal xtuvalue, defaultvalue, refer_value;
            List<decimal> supportvalue = new List<decimal>();

            // Throws if ServiceInfo is null or empty; the first entry is taken as the model name
            // without checking its Id.
            model_name = ServiceInfo[0].Data;
            // Control 0's active value is the multiplier for turbo_min; without it, the CIM
            // MaxClockSpeed (already a frequency) is used instead, which changes how turbo_min is
            // derived below.
            if (TuningControls.Find(x => x.Id == 0) != null){
                refer_value = TuningControls.Find(x => x.Id == 0).ActiveValue;     
            }
            else
            {
                refer_value = GetCPU_Max_NonTurbo();
            }

            if (TuningControls.Find(x => x.Id == 1) != null)
            {
                reference = TuningControls.Find(x => x.Id == 1).ActiveValue;
            }
            else if (MonitorControls.Find(x => x.Id == 15) != null)
            {
                // Used only when control 1 is absent; if monitor 15 is also absent, reference
                // keeps whatever value it already holds.
                reference = Convert.ToDecimal(monitor.GetMonitorValue(15));
            }

            // A zero reference would make every derived frequency zero, so it falls back to 100.
            if(reference == 0) reference = 100;

            if (TuningControls.Find(x => x.Id == 0) != null)
            {
                // Frequency as reference × ratio, e.g. 100 × 26 = 2600; Math.Round uses banker's
                // rounding for exact .5 results.
                turbo_min = (int)Math.Round(reference * refer_value, 0);
            }
            else
            {
                turbo_min = (int)refer_value;
                // Integer division rounds down to a multiple of 100, e.g. 2592 becomes 2500.
                turbo_min = (turbo_min/100)*100;
            }

            // LE10 (GetTunningControl) PL1 ID=48
            if (TuningControls.Find(x => x.Id == 48) != null)
            {
                supportvalue = TuningControls.Find(x => x.Id == 48).SupportedValues;
                defaultvalue = TuningControls.Find(x => x.Id == 48).DefaultValue;
                // The string "79228162514264337593543950335" is decimal.MaxValue; such entries are
                // removed so that the first remaining supported value can serve as the minimum.
                for (int i = 0; i < supportvalue.Count; i++)
                {
                    if (supportvalue[i].ToString().Equals("79228162514264337593543950335"))
                    {
                        supportvalue.RemoveAt(i);
                    }
                }
                // Throws ArgumentOutOfRangeException if the supported list ends up empty.
                PL1_Min_From_XTU = (int)supportvalue[0];
                PL1_Default_From_XTU = (int)defaultvalue;
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 48 == null");
            }

            // LE10 (GetTunningControl) PL時間 ID=66
            if (TuningControls.Find(x => x.Id == 66) != null)
            {
                defaultvalue = TuningControls.Find(x => x.Id == 66).DefaultValue;
                // The decimal default is truncated to an int before it is stored in a float, so a
                // default such as 28.5 becomes 28.
                PLTime_Default_From_XTU = (int)defaultvalue;
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 66 == null");
            }

            // LE10 (GetTunningControl) PL2 ID=47
            if (TuningControls.Find(x => x.Id == 49) != null)
            {
                // PL2's default is read only when control 49 also exists; otherwise
                // PL2_Default_From_XTU stays at its earlier value.
                if (TuningControls.Find(x => x.Id == 47) != null)
                {
                    defaultvalue = TuningControls.Find(x => x.Id == 47).DefaultValue;
                    PL2_Default_From_XTU = (int)defaultvalue;
                }
                else
                {
                    DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 47 == null");
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 49 == null");
            }

            // LE10 (GetTunningControl) CPU VR ID=102
            if (TuningControls.Find(x => x.Id == 102) != null)
            {
                supportvalue = TuningControls.Find(x => x.Id == 102).SupportedValues;
                defaultvalue = TuningControls.Find(x => x.Id == 102).DefaultValue;
                bool vrAuto = false;
                // Auto is detected when any supported value equals decimal.MaxValue; the default
                // value itself is still stored as an int.
                for (int i = 0; i < supportvalue.Count; i++)
                {
                    if (supportvalue[i].ToString().Equals("79228162514264337593543950335")) vrAuto = true;
                }
                CPU_VR_Auto_Default_From_XTU = vrAuto;
                CPU_VR_Default_From_XTU = (int)defaultvalue;
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 102 == null");
            }

            // LE10 (GetTunningControl) CPU 電壓 ID=2
            if (TuningControls.Find(x => x.Id == 2) != null)
            {
                // Takes the control's active value, not its default; the zero and nonzero branches
                // below both store that value as a float.
                xtuvalue = TuningControls.Find(x => x.Id == 2).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 2).DefaultValue;
                if (xtuvalue == 0)
                {
                    Voltage_Override_Default_From_XTU = 0;
                }
                else
                {
                    Voltage_Override_Default_From_XTU = (float)xtuvalue;
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x02 == null");
            }

            // LE10 (GetTunningControl) CPU Core 倍頻最大、ID=29   裝置最大效能
            if (TuningControls.Find(x => x.Id == 29) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 29).ActiveValue;
                supportvalue = TuningControls.Find(x => x.Id == 29).SupportedValues;
                defaultvalue = TuningControls.Find(x => x.Id == 29).DefaultValue;
                // 將萃取出來的 CPU Turbo 頻率記錄
                if (default_Ratio1_From_WMI18 != 0)
                {
                    Default_Ratio.Add(29, default_Ratio1_From_WMI18);
                    // A nonzero firmware ratio takes priority, both as the stored default and for
                    // turbo_max, e.g. reference 100 and byte 47 give 4700.
                    turbo_max = (int)Math.Round(reference * default_Ratio1_From_WMI18) ;   //用BIOS的設定
                }
                else
                {
                    Default_Ratio.Add(29, defaultvalue);
                    turbo_max = (int)Math.Round(reference * defaultvalue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 29 == null");
            }

            // LE10 (GetTunningControl) CPU Core 倍頻燈號1、ID=30    裝置最高燈號1
            if (TuningControls.Find(x => x.Id == 30) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 30).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 30).DefaultValue;
                // Same rule for each per-control ratio: the firmware byte is stored when nonzero,
                // otherwise the SDK default is stored.
                if (default_Ratio2_From_WMI18 != 0)
                {
                    Default_Ratio.Add(30, default_Ratio2_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(30, defaultvalue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 30 == null");
            }

            // LE10 (GetTunningControl) CPU Core 倍頻燈號2、ID=31    裝置最高燈號2
            if (TuningControls.Find(x => x.Id == 31) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 31).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 31).DefaultValue;
                if (default_Ratio3_From_WMI18 != 0)
                {
                    Default_Ratio.Add(31, default_Ratio3_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(31, defaultvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 31 == null");
            }

            // LE10 (GetTunningControl) CPU Core 倍頻燈號3、ID=32    裝置最高燈號3
            if (TuningControls.Find(x => x.Id == 32) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 32).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 32).DefaultValue;
                if (default_Ratio4_From_WMI18 != 0)
                {
                    Default_Ratio.Add(32, default_Ratio4_From_WMI18);
                }
                else
                {
                    // Unlike the neighbouring controls, this fallback stores the control's active
                    // value rather than its default value.
                    Default_Ratio.Add(32, xtuvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 32 == null");
            }

            // LE10 (GetTunningControl) CPU 倍頻燈號6 ID=42
            if (TuningControls.Find(x => x.Id == 42) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 42).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 42).DefaultValue;
                if (default_Ratio5_From_WMI18 != 0)
                {
                    Default_Ratio.Add(42, default_Ratio5_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(42, defaultvalue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x2A == null");
            }

            // LE10 (GetTunningControl) iGPU 倍頻燈號3 ID=43
            if (TuningControls.Find(x => x.Id == 43) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 43).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 43).DefaultValue;
                if (default_Ratio6_From_WMI18 != 0)
                {
                    Default_Ratio.Add(43, default_Ratio6_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(43, defaultvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x2B == null");
            }

            // LE10 (GetTunningControl) CPU 倍頻 超核燈號4 ID=96
            if (TuningControls.Find(x => x.Id == 96) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 96).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 96).DefaultValue;
                if (default_Ratio7_From_WMI18 != 0)
                {
                    Default_Ratio.Add(96, default_Ratio7_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(96, defaultvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x60 == null");
            }

            // LE10 (GetTunningControl) CPU 倍頻燈號5 ID=97
            if (TuningControls.Find(x => x.Id == 97) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 97).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 97).DefaultValue;
                if (default_Ratio8_From_WMI18 != 0)
                {
                    Default_Ratio.Add(97, default_Ratio8_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(97, defaultvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x61 == null");
            }

            // LE10 (GetTunningControl) iGPU GT 倍頻燈號4(iGPU Synch) ID=107
            if (TuningControls.Find(x => x.Id == 107) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 107).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 107).DefaultValue;
                if (default_Ratio9_From_WMI18 != 0)
                {
                    Default_Ratio.Add(107, default_Ratio9_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(107, defaultvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x6b == null");
            }


            // LE10 (GetTunningControl) iGPU GT 倍頻燈號5      ID=108 裝置最高燈號5
            if (TuningControls.Find(x => x.Id == 108) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 108).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 108).DefaultValue;
                if (default_Ratio10_From_WMI18 != 0)
                {
                    Default_Ratio.Add(108, default_Ratio10_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(108, defaultvalue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x6c == null");
            }


            // LE10 (GetTunningControl) iGPU 倍頻同步 ID=4500
            if (TuningControls.Find(x => x.Id == 4500) != null)
            {
                // Controls 4500 through 4507 have no firmware byte, so their SDK default is always
                // the one stored.
                xtuvalue = TuningControls.Find(x => x.Id == 4500).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4500).DefaultValue;
                Default_Ratio.Add(4500, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x1194 == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 5(9) ID=4501
            if (TuningControls.Find(x => x.Id == 4501) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4501).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4501).DefaultValue;
                Default_Ratio.Add(4501, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x1195 == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 6(10)
            if (TuningControls.Find(x => x.Id == 4502) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4502).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4502).DefaultValue;
                Default_Ratio.Add(4502, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x1196 == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 7(11)
            if (TuningControls.Find(x => x.Id == 4503) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4503).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4503).DefaultValue;
                Default_Ratio.Add(4503, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x1197 == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 8(12)
            if (TuningControls.Find(x => x.Id == 4504) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4504).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4504).DefaultValue;
                Default_Ratio.Add(4504, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x1198 == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 9(13)
            if (TuningControls.Find(x => x.Id == 4505) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4505).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4505).DefaultValue;
                Default_Ratio.Add(4505, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x1199 == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 10(14)
            if (TuningControls.Find(x => x.Id == 4506) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4506).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4506).DefaultValue;
                Default_Ratio.Add(4506, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x119a == null");
            }

            // LE10 (GetTunningControl) CPU Big Core 倍頻 11(15)
            if (TuningControls.Find(x => x.Id == 4507) != null)
            {
                xtuvalue = TuningControls.Find(x => x.Id == 4507).ActiveValue;
                defaultvalue = TuningControls.Find(x => x.Id == 4507).DefaultValue;
                Default_Ratio.Add(4507, defaultvalue);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, LoadTuningControl, x.Id == 0x119b == null");
            }

            // Logs every key and value now in Default_Ratio, including entries left from earlier
            // calls, in the dictionary's enumeration order.
            string default_Ratio_message = "ocInfo,\r\n";
            foreach (var item in Default_Ratio)
            {
                default_Ratio_message = default_Ratio_message + $"id= {item.Key.ToString()}, default ratio={item.Value.ToString()}\r\n";
            }
            DebugLog.WriteDbgLog2Inlog(default_Ratio_message);
        }

        /// <summary>
        /// Runs a PowerShell CIM query for the processor's MaxClockSpeed and returns the value from
        /// the last result, so on a system with several processor objects only the last one counts.
        /// It returns 0 when there are no results, and Convert.ToInt32 throws if a result does not
        /// parse as an integer.
        /// </summary>
        int GetCPU_Max_NonTurbo()
        {
            int value = 0;
            using (PowerShell ps = PowerShell.Create())
            {
                ps.AddScript("(Get-CimInstance CIM_Processor).MaxClockSpeed");
                foreach (PSObject result in ps.Invoke())
                {
                    value = Convert.ToInt32(result.ToString());

                }
            }
            return value;
        }

        /// <summary>
        /// Chooses one default per setting, with the firmware values taking priority whenever they
        /// are nonzero and the SDK values used otherwise. It reads fields set by Read_package_WMI18
        /// and Read_Value_FromXTU, so both must run first; unfilled fields are zero, and a setting
        /// with both sources at zero ends up zero.
        /// </summary>
        void Sorting_Default_Info()
        {
            //有些CPU預設值要從獨立包拿出來，否則無法調整，有些CPU預設值則不是初階權限，只能到進階模式才能拿得到，有些需要轉換才能顯示
            //例外偵測機制，天真地認為INSYDE的CPU電壓偏移不會是-45591等天曉得是啥數字，而MSR的預設值也不會是0，再者MSR的VR不會是壞掉的-1
            //OC Engine已將初階的CPU預設值讀進來了，初階偶有進階才有的才會用到FromWMI18，電壓和負偏移純進階才有的才會用到FromWMI18

            if (PL1_Default_From_WMI18 != 0)
                Default_PL1 = PL1_Default_From_WMI18;
            else
                Default_PL1 = PL1_Default_From_XTU;

            // The uint firmware value is converted to float; a zero firmware value means the SDK's
            // truncated default is used.
            if (PLTime_Default_From_WMI18 != 0)
                Default_PLTime = PLTime_Default_From_WMI18;
            else
                Default_PLTime = PLTime_Default_From_XTU;

            if (PL2_Default_From_WMI18 != 0)
                Default_PL2 = PL2_Default_From_WMI18;
            else
                Default_PL2 = PL2_Default_From_XTU;

            // Auto from the firmware wins; otherwise the SDK's auto flag is used, even when a
            // firmware VR value exists.
            if (Default_VRAuto_From_WMI18 == true)
                Default_CPU_VR_Auto = true;
            else
                Default_CPU_VR_Auto = CPU_VR_Auto_Default_From_XTU;

            // The all-ones auto pattern is nonzero, so it is cast to int here and stored as -1.
            if (VR_Default_From_WMI18 != 0)
                Default_CPU_VR = (int)VR_Default_From_WMI18;
            else
                Default_CPU_VR = CPU_VR_Default_From_XTU;

            // There is no SDK fallback for the core offset; zero from the firmware simply stays
            // zero.
            if (CPU_default_voltage_offset_From_WMI18 != 0)
                Default_Voltage_Offset = CPU_default_voltage_offset_From_WMI18;
            else
                Default_Voltage_Offset = 0;

            Default_Voltage_Override = Voltage_Override_Default_From_XTU;

            // Taken from the firmware without a fallback, so it stays zero when Read_package_WMI18
            // has not run.
            Default_Voltage_GT = CPU_default_voltage_GT_offset_From_WMI18;
        }
        /// <summary>
        /// Chooses between live values read through DCHU and the defaults chosen by
        /// Sorting_Default_Info, based on IsSaved. Any flag other than exactly 1 copies the
        /// defaults, so Sorting_Default_Info must run first for them to be meaningful.
        /// </summary>
        void Sorting_Current_Info()
        {

            int cur = IsSaved();

            if (cur == 1)
            {
                Current_PL1 = DCHU.GetPowerLimit1CurrentValue();
                Current_PL2 = DCHU.GetPowerLimit2CurrentValue();
                Current_PLTime = DCHU.GetPowerLimitTimeValue();
                // Only a return of exactly 1 counts as auto; any other value means manual.
                if (DCHU.GetCPUVRAuto() == 1)
                    Current_CPU_VR_Auto = true;
                else
                    Current_CPU_VR_Auto = false;
                Current_CPU_VR = DCHU.GetCPUVRCurrentValue();
                Current_Voltage_Offset = DCHU.GetCPUVoltageOffset();
                Current_Voltage_Override = DCHU.GetP1OverrideVoltageValue();
                Current_Voltage_GT = DCHU.GetGraphicsVoltage();
                // Adds the live ratios into Current_Ratio, which throws if Current_Ratio already
                // holds those IDs.
                GetCurrentRatioFromInsydeBuffer();
            }
            else
            {
                Current_PL1 = Default_PL1;
                Current_PL2 = Default_PL2;
                Current_PLTime = Default_PLTime;
                Current_CPU_VR_Auto = Default_CPU_VR_Auto;
                Current_CPU_VR = Default_CPU_VR;
                Current_Voltage_Offset = Default_Voltage_Offset;
                Current_Voltage_Override = Default_Voltage_Override;
                Current_Voltage_GT = Default_Voltage_GT;
                // This assigns a reference, not a copy: Current_Ratio and Default_Ratio become the
                // same dictionary, so a later change through either name is seen by both, and a
                // later GetCurrentRatioFromInsydeBuffer would add into Default_Ratio.
                Current_Ratio = Default_Ratio;            
            }
        }

        /// <summary>
        /// Reads four bytes of stored application settings and returns them as an int;
        /// Sorting_Current_Info treats 1 as meaning that live values are in effect.
        /// </summary>
        public int IsSaved()
        {
            byte[] temp = new byte[4];
            DCHU.ReadAppSettings(6, 32, 1, ref temp[0]);
            // BitConverter uses the machine's byte order, which is little-endian on Windows x86
            // and x64, so the first byte is the least significant.
            int res = BitConverter.ToInt32(temp, 0);
            DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, IsSaved= {res}");
            return res;
        }

        /// <summary>
        /// Queries DCHU for the current ratio of each of the 18 control IDs used as keys in
        /// Default_Ratio and adds the results to Current_Ratio. Add throws ArgumentException on an
        /// existing key, so Current_Ratio must not already contain these IDs, including when it was
        /// aliased to Default_Ratio earlier.
        /// </summary>
        void GetCurrentRatioFromInsydeBuffer()
        {
            int value = 0;
            value = DCHU.GetCPUCoreRatioCurrentValue(29);
            Current_Ratio.Add(29, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(30);
            Current_Ratio.Add(30, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(31);
            Current_Ratio.Add(31, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(32);
            Current_Ratio.Add(32, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(42);
            Current_Ratio.Add(42, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(43);
            Current_Ratio.Add(43, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(96);
            Current_Ratio.Add(96, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(97);
            Current_Ratio.Add(97, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(107);
            Current_Ratio.Add(107, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(108);
            Current_Ratio.Add(108, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4500);
            Current_Ratio.Add(4500, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4501);
            Current_Ratio.Add(4501, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4502);
            Current_Ratio.Add(4502, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4503);
            Current_Ratio.Add(4503, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4504);
            Current_Ratio.Add(4504, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4505);
            Current_Ratio.Add(4505, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4506);
            Current_Ratio.Add(4506, value);
            value = DCHU.GetCPUCoreRatioCurrentValue(4507);
            Current_Ratio.Add(4507, value);
        }


        /// <summary>
        /// Refreshes the per-second fields from SDK monitors 5 and 17, a second monitor for
        /// voltage, DCHU data block 12 for temperature and the CPU counter. The monitor values go
        /// through string formatting and parsing with the same culture, so the round trip keeps
        /// them consistent.
        /// </summary>
        public void Read_PerSecondInfo()
        {

            decimal value = Convert.ToDecimal(monitor.GetMonitorValue(5));
            // Rounds to two places before scaling, e.g. 3.456 becomes "3.46" and then 3460.
            string CPU_freq = Math.Round(value, 2).ToString("#0.###");
            CPU_Frequency_Per_Second = (int)(Convert.ToDouble(CPU_freq) * 1000);

            //=================   CPU VID
            value = Convert.ToDecimal(monitor.GetMonitorValue(2768240644u));
            // Kept as text rounded to four places, e.g. 1.23456 becomes "1.2346".
            Voltage_Per_Second = Math.Round(value, 4).ToString("#0.#####");

            //=================   System Temperature
            byte[] info = new byte[256];
            DCHU.GetDCHU_Data(12, ref info[0]);

            // The label "0" matches none of the cases in CalCPUTemp, so the raw byte at 0x12
            // passes through unchanged as the temperature.
            Temperature_Per_Second = CalCPUTemp("0", info[0x12]);

            //=================   CPU Usage
            String MonitorValue = Convert.ToInt32(cpuCounter.NextValue()).ToString(); ;
            // The counter value is rounded to the nearest whole percent; right after
            // InitialiseCPUCounter the first reading is 0.
            string Useage = MonitorValue;
            CPU_Usage_Per_Second = Convert.ToInt16(MonitorValue);

            //=================   Memory Speed
            value = Convert.ToDecimal(monitor.GetMonitorValue(17));
            string mem_freq = Math.Round(value, 0).ToString("#0.###");
            // Rounded to a whole number before being stored, e.g. 2666.7 becomes 2667.
            Memory_Frequency_Per_Second = (int)(Convert.ToDouble(mem_freq));

        }

        /// <summary>
        /// Maps a raw temperature through a piecewise-linear curve chosen by an exact TDP label;
        /// unknown labels return the raw value. For example, "65W" with 70 gives (70 − 35) × 0.41 +
        /// 43.70 = 58.05, which rounds to 58, and "84W" with 72 gives 60 × 0.33 + 44 = 63.8, which
        /// rounds to 64. The label match is case-sensitive.
        /// </summary>
        private int CalCPUTemp(string CPUTDP, int set_remote)
        {
            int remote_temp = set_remote;
            double value = 0;

            if (CPUTDP == "84W" || CPUTDP == "88W")
            {
                if (remote_temp > 60)
                {
                    // Above 60, readings are compressed toward 44 and up; at or below 60 they only
                    // drop by 1, so 60 gives 59 while 61 gives 60.17, which rounds to 60.
                    value = (remote_temp - 12) * 0.33 + 44.00;
                }
                else
                {
                    value = remote_temp - 1;
                }
            }
            else if (CPUTDP == "65W")
            {
                if (remote_temp > 50)
                {
                    value = (remote_temp - 35) * 0.41 + 43.70;
                }
                else
                {
                    value = remote_temp - 1;
                }

            }
            else if (CPUTDP == "91W")
            {
                // Above 50, 51 gives 42 × 0.22 + 43.70 = 52.94, which rounds to 53; at or below 50
                // the reading is reduced by 5.
                if (remote_temp > 50)
                {
                    value = (remote_temp - 9) * 0.22 + 43.70;
                }
                else
                {
                    value = remote_temp - 5;
                }               
            }
            else if (CPUTDP == "35W")
            {
                // Halving plus 16 keeps the curve continuous at 32: 32 × 0.5 + 16 = 32.
                if (remote_temp > 32)
                {
                    value = remote_temp * 0.5 + 16.00;
                }
                else
                {
                    value = remote_temp;
                }
            }
            else if (CPUTDP == "47W")
            {
                // Halving plus 13 is likewise continuous at 26: 26 × 0.5 + 13 = 26.
                if (remote_temp > 26)
                {
                    value = remote_temp * 0.5 + 13.00;
                }
                else
                {
                    value = remote_temp;
                }
            }
            else
                value = remote_temp;


            // Math.Round defaults to banker's rounding, so an exact .5 goes to the even neighbour,
            // e.g. 58.5 becomes 58.
            return (int)Math.Round(value, 0);
        }

        /// <summary>
        /// Looks for an installed service named exactly "XTU3SERVICE" with a case-sensitive
        /// comparison, and returns false with a log entry when none matches.
        /// </summary>
        public bool IsXTUServiceExist()
        {
            ServiceController[] services = ServiceController.GetServices();
            var svrController = services.FirstOrDefault(s => s.ServiceName == "XTU3SERVICE");
            if (svrController == null)
            {
                DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, XTU Service not found");
                return false;
            }
            else return true;
        }

        // 每隔0.1秒，用以下兩情形判定是否要前往下一步的開啟XTU流程。1: XTU服務已開啟。2:開啟XTU服務超過30次仍未成功。
        public bool IsXTUServiceRunning() //讓CPUOC自動開啟XTU服務，並每0.1秒偵測一次XTU是否成功開啟過。若開啟服務超過30次未成功開啟就返回假。
        {
            // The body runs at most 31 times, because the check compares before incrementing and
            // passes for counts 0 through 29, with a 100 ms pause after each pass that does not
            // return, so the wait is about 3.1 seconds in all.
            int count = 0;
            bool counting = false;
            do
            {
                // A new controller is built on each pass so that Status is read fresh every time.
                using (ServiceController svrController = new ServiceController())
                {
                    svrController.ServiceName = "XTU3SERVICE";
                    if (svrController.Status == ServiceControllerStatus.Running)
                    {
                        counting = true;
                        DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, XTU Service is RUNNING.");
                        return true;
                    }
                    else
                    {
                        // Start is requested only from the Stopped state; when the service is in a
                        // pending state, the loop just waits and checks again.
                        if (svrController.Status == ServiceControllerStatus.Stopped)
                        {
                            svrController.Start();
                        }
                    }
                }
                Thread.Sleep(100);
            } while (count++ < 30 && !counting);

            DebugLog.WriteDbgLog2Inlog($"CPUOC_BG, XTU Service not running");
            return false;
        }

        /// <summary>
        /// Reads DCHU data block 96 into an int; when bit 0x40 is set the result is false,
        /// otherwise true, e.g. 0x41 gives false and 0x01 gives true.
        /// </summary>
        public bool IsControlCenterControlCPU_UnderVolting()
        {
            int temp = 0;
            DCHU.GetDCHU_Data(96, ref temp);
            if ((temp & 0x40) == 0x40)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns the byte at index 2 of WMI package 17; the array allocated first is replaced by
        /// the returned one.
        /// </summary>
        public byte GetCustomId()
        {
            byte[] temp = new byte[256];

            temp = ConsoleCPUOC_Background.DCHU.GetWMIPackage(17);
            return temp[2];
        }

        public bool Write_XTU(uint ID, decimal value, out bool rebootRequired)
        {
            // Throws NullReferenceException when no control has this ID; the control's reboot flag
            // is passed to Tune and also handed back through the out parameter.
            rebootRequired = TuningControls.Find(x => x.Id == ID).RequiresReboot;
            var result = SetTuning.Tune(ID, value, rebootRequired);
            return (bool)result;
        }

        //檢查是不是關閉Under Volting;Under Volting = true 表示控制台開啟 /false 表示 控制台關閉
        public bool CheckUnderVoltingController()
        {
            // Uses the same bit test as IsControlCenterControlCPU_UnderVolting on data block 96,
            // so the two methods always return the same result.
            int temp = 0;
            DCHU.GetDCHU_Data(96, ref temp);
            if ((temp & 0x40) == 0x40)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Linear search over Default_Ratio; decimal keys compare by value, so 29 and 29.0m match.
        /// It returns 0 for an unknown ID, which cannot be told apart from a stored zero ratio.
        /// </summary>
        public decimal GetCoreRatioDefault(decimal id)
        {
            foreach (var item in Default_Ratio)
            {
                if (item.Key == id)
                {
                    return item.Value;
                }
            }
            return 0;
        }

        public Version GetSdkVersion()
        {
            foreach (var item in ServiceInfo)
            {
                // The match ignores case through ToLower; a Data string that Version cannot parse
                // throws instead of returning null.
                if (item.Id.ToLower().Equals("sdk version"))
                {
                    return new Version(item.Data);
                }
            }
            // Returned when no entry matches; a null ServiceInfo throws in the loop before this
            // point is reached.
            return null;
        }
    }
}
