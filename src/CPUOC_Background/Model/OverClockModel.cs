/*
 * Gathers CPU and memory tuning data from three places: WMI queries, a 256-byte buffer fetched
 * with DCHU.GetDCHU_Data_Buffer(18, …), and the Intel overclocking SDK's tuning controls. It
 * merges them into public Default_* and Current_* fields. The constructor writes the assembly
 * version through DCHU and loads the SDK service info, tuning controls and monitors. Initial()
 * must then run once, in this order: memory info, buffer 18 decode, SDK read, default resolution,
 * then current resolution. Defaults prefer a nonzero buffer value over the SDK value; current
 * values come from DCHU getters when the saved flag is 1, otherwise they reuse the defaults. The
 * remaining members serve callers directly: CPU usage sampling, slider option lists, service
 * checks, ini-based text lookup and writing one tuning value through the SDK.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using ConsoleCPUOC_Background;
using GalaSoft.MvvmLight;
using Intel.Overclocking.SDK.Monitoring;
using Intel.Overclocking.SDK.ServiceInfo;
using Intel.Overclocking.SDK.Tuning;

namespace CPUOC_Background.Model
{
    /// <summary>
    /// Public fields are filled by Initial and read by callers afterwards. Several steps call Add
    /// on dictionaries that start empty, so running Initial a second time on the same instance
    /// throws ArgumentException on the repeated keys.
    /// </summary>
    class OverClockModel : ObservableObject
    {
        // For Usage
        private PerformanceCounter cpuCounter;
        /// <summary>
        /// These hold the previous and the latest samples across GetCPUTotalUsage calls. A default
        /// CounterSample has BaseValue 0, which that method reads as "no sample taken yet".
        /// </summary>
        private CounterSample oldCpuUsageValue;
        private CounterSample newCpuUsageValue;

        private ServiceInfo serviceInfo;
        public TuningInfo tuningInfo;

        private MonitorInfo monitor;


        // for Memory
        public struct GarneliaMemory
        {
            /// <summary>
            /// The sum covers only modules whose FormFactor reads 12, each converted from bytes to
            /// MB by integer division before adding.
            /// </summary>
            public UInt64 Capacity;     // in MB, 實際大小
            public String Manufacturer;
            /// <summary>
            /// Holds the highest Speed seen among those same modules, starting from 0 on every
            /// GetMemoryInfo run.
            /// </summary>
            public int Speed;           // Mhz 整段標示，實際使用非該整數
        };
        private GarneliaMemory MyGarneliaMemory;

        public struct MemoryData
        {
            /// <summary>
            /// The raw memory fields decoded from buffer 18 are kept in the *_From_WMI18 fields
            /// below; GetMemoryInfo fills size here.
            /// </summary>
            public UInt16 version;
            public UInt16 Voltage_Uint;                     // 電壓單位
            public UInt16 Memory_Current_Voltage;           // 記憶體現在電壓
            public UInt16 Memory_Default_Voltage;           // 記憶體預設電壓
            public List<UInt16> Memory_Voltage_Support_Value;
            /// <summary>
            /// Four entries, one per 32-byte block of buffer 18 starting at offsets 48, 80, 112 and
            /// 144.
            /// </summary>
            public XMP[] Memory_XMP_Profile;
            public String size;             // 實際顯示大小
            public int speed_max;           // 記憶體的最大速度
            public int current_freq_speed;  // 記憶體目前頻率
            public int Current_usage;       // 記憶體目前使用量
        };
        public MemoryData myMemoryData;

        /// <summary>
        /// Each field holds one little-endian 16-bit word from buffer 18, widened to UInt32.
        /// tVoltage is replaced by 1200 when its word is 0.
        /// </summary>
        public struct XMP
        {
            public UInt32 tCL;
            public UInt32 tRCD_tRP;
            public UInt32 tRAS;
            public UInt32 tCWL;
            public UInt32 tFAW;
            public UInt32 tREFI;
            public UInt32 tRFC;
            public UInt32 tRRD;
            public UInt32 tRTP;
            public UInt32 tWR;
            public UInt32 tWTR;
            public UInt32 tVoltage;
        };
        /// <summary>
        /// Read_Value_FromXTU takes element 0's Data as model_name, so this list must hold at least
        /// one item before Initial runs.
        /// </summary>
        public List<ServiceInfoData> ServiceInfo { get; set; }
        /// <summary>
        /// Every lookup in this class is a linear Find by Id that returns the first match or null.
        /// A null means the platform offers no such control.
        /// </summary>
        public List<ClientTuningControl> TuningControls { get; set; }
        public List<ClientSystemInfoItem> NewServiceInfo { get; set; }
        public List<ClientMonitor> MonitorControls { get; set; }

        /// <summary>
        /// Supplies the saved flag read in Sorting_Current_Info and the UI language setting read in
        /// TranslationLanguage.
        /// </summary>
        private DCHUModel dchuModel = new DCHUModel();
        public ITuningLibrary SetTuning = TuningLibrary.Instance;
        public string model_name;
        /// <summary>
        /// Both are products of reference and a ratio, except the CIM fallback for turbo_min.
        /// turbo_max is set in Read_Value_FromXTU and then overwritten at the end of Initial.
        /// </summary>
        public int turbo_min, turbo_max;
        /// <summary>
        /// Assigned for every WMI module, whatever its form factor, so it ends up with the
        /// ConfiguredClockSpeed of the last module enumerated.
        /// </summary>
        public int memory_speed_max;
        public decimal reference;       //基本單位，一般為100，有的為133.33(i7-4xxx, i5-4xxx))

        /// <summary>
        /// Win32 ini reader used by TranslationLanguage. When the key is absent it copies def into
        /// retStr, and it never writes more than bufferSize characters including the terminator.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        private IServiceInfoLibrary serviceInfoLibrary = ServiceInfoLibrary.Instance;

        /// <summary>
        /// Raw values decoded from buffer 18 by Read_Package_WMI18, kept in the buffer's own units.
        /// </summary>
        private UInt16 Memory_Version_From_WMI18;
        private UInt16 Memory_Voltage_Uint_From_WMI18;
        private UInt16 Memory_Current_Voltage_From_WMI18;
        private UInt16 Memory_Default_Voltage_From_WMI18;
        private List<UInt16> Memory_Voltage_Support_Value_From_WMI18;
        private XMP[] Memory_XMP_Profile_From_WMI18;

        /// <summary>
        /// Power limits scaled to whole units by dividing by 1,000,000 or 1,000. A value of 0 makes
        /// Sorting_Default_Info fall back to the SDK value instead.
        /// </summary>
        private int PL1_Default_From_WMI18;
        private int PL2_Default_From_WMI18;
        /// <summary>
        /// Both are signed. The CPU offset uses bit 15 of its word as a sign flag; the GT offset is
        /// always negated.
        /// </summary>
        private int CPU_default_voltage_offset_From_WMI18;
        private int CPU_default_voltage_GT_offset_From_WMI18;


        /// <summary>
        /// Both are copied as read. A VR value of 0xFFFFFFFF also sets Default_VRAuto_From_WMI18.
        /// </summary>
        private uint PLTime_Default_From_WMI18;
        private uint VR_Default_From_WMI18;
        /// <summary>
        /// Starts false and is only ever set to true, never reset.
        /// </summary>
        private bool Default_VRAuto_From_WMI18;

        /// <summary>
        /// Raw single bytes from offsets 208–211 and 213–218. In Read_Value_FromXTU a nonzero byte
        /// overrides the SDK default ratio of the matching control.
        /// </summary>
        private UInt32 default_Ratio1_From_WMI18;
        private UInt32 default_Ratio2_From_WMI18;
        private UInt32 default_Ratio3_From_WMI18;
        private UInt32 default_Ratio4_From_WMI18;
        private UInt32 default_Ratio5_From_WMI18;
        private UInt32 default_Ratio6_From_WMI18;
        private UInt32 default_Ratio7_From_WMI18;
        private UInt32 default_Ratio8_From_WMI18;
        private UInt32 default_Ratio9_From_WMI18;
        private UInt32 default_Ratio10_From_WMI18;

        /// <summary>
        /// Values read from the SDK tuning controls in Read_Value_FromXTU. They serve as fallbacks
        /// when the matching buffer-18 value is 0, and as the only source for the voltage
        /// overrides.
        /// </summary>
        private int PL1_Min_From_XTU;
        private int PL1_Default_From_XTU;
        private float PLTime_Default_From_XTU;
        private int PL2_Default_From_XTU;
        private bool CPU_VR_Auto_Default_From_XTU;
        private int CPU_VR_Default_From_XTU;
        private float P1_Voltage_Override_Default_From_XTU;
        /// <summary>
        /// Keyed by control Id. Each value is (P1 override default minus that control's default) ×
        /// 1000, stored as short.
        /// </summary>
        private Dictionary<decimal, short> Other_Cores_Voltage_Override_Default_From_XTU = new Dictionary<decimal, short>();
        /// <summary>
        /// Keyed by control Id. Each value is the control's active value × 1000.
        /// </summary>
        private Dictionary<decimal, decimal> Core_Voltage_Offset_Active_From_XTU = new Dictionary<decimal, decimal>();

        // default
        public int Default_PL1;
        public float Default_PLTime;
        public int Default_PL2;
        public bool Default_CPU_VR_Auto;
        public int Default_CPU_VR;
        public float Default_P1_Voltage_Override;
        public Dictionary<decimal, decimal> Default_Core_Voltage_Offset = new Dictionary<decimal, decimal>();
        public Dictionary<decimal, short> Default_Other_Cores_Voltage_Override = new Dictionary<decimal, short>();
        public int Default_Voltage_GT;
        public Dictionary<decimal, decimal> Default_Ratio = new Dictionary<decimal, decimal>();

        // current
        public int Current_PL1;
        public float Current_PLTime;
        public int Current_PL2;
        public bool Current_CPU_VR_Auto;
        public int Current_CPU_VR;
        public Dictionary<decimal, decimal> Current_Cores_Voltage_Offset = new Dictionary<decimal, decimal>();
        public float Current_P1_Voltage_Override;
        public Dictionary<decimal, short> Current_Other_Cores_Voltage_Override = new Dictionary<decimal, short>();
        public int Current_Voltage_GT;
        public Dictionary<decimal, decimal> Current_Ratio = new Dictionary<decimal, decimal>();

        /// <summary>
        /// The constructor only prepares data sources; no Default_* or Current_* value exists until
        /// Initial runs. Null results are only logged, so any later code that dereferences them
        /// fails at that point instead.
        /// </summary>
        public OverClockModel()
        {
            // This runs first, so the version bytes are written even if any of the SDK calls below
            // throws.
            SetAppVersion();

            InitialiseCPUCounter();

            if (SetTuning == null) { DebugLog.WriteDbgLog2Inlog("CPUOC, SetTuning == null"); }


            serviceInfo = new ServiceInfo();
            ServiceInfo = serviceInfo.GetServiceInfoList();
            if (ServiceInfo == null) { DebugLog.WriteDbgLog2Inlog("CPUOC, ServiceInfo == null"); }

            tuningInfo = new TuningInfo();
            if (tuningInfo == null) { DebugLog.WriteDbgLog2Inlog("CPUOC, tuningInfo == null"); }

            // TuningControls must be loaded before Initial, because Read_Value_FromXTU,
            // GetScaleDataList and Write_XTU all search it.
            TuningControls = tuningInfo.GetAvailableControls();
            if (TuningControls == null) { DebugLog.WriteDbgLog2Inlog("CPUOC, TuningControls == null"); }

            monitor = new MonitorInfo();

            MonitorControls = monitor.GetAvailableMonitors();
            if (MonitorControls == null) { DebugLog.WriteDbgLog2Inlog("CPUOC, MonitorControls == null"); }
        }

        private void SetAppVersion()
        {
            int Major = Assembly.GetExecutingAssembly().GetName().Version.Major;
            int Minor = Assembly.GetExecutingAssembly().GetName().Version.Minor;
            int Build = Assembly.GetExecutingAssembly().GetName().Version.Build;
            int Revision = Assembly.GetExecutingAssembly().GetName().Version.Revision;

            byte[] bytesMajor = BitConverter.GetBytes(Major);
            DCHU.WriteAppSettings(0, 28, 1, ref bytesMajor[0]);

            byte[] bytesMinor = BitConverter.GetBytes(Minor);
            DCHU.WriteAppSettings(0, 29, 1, ref bytesMinor[0]);

            byte[] bytesBuild = BitConverter.GetBytes(Build);
            DCHU.WriteAppSettings(0, 30, 1, ref bytesBuild[0]);

            byte[] bytesRevision = BitConverter.GetBytes(Revision);
            DCHU.WriteAppSettings(0, 31, 1, ref bytesRevision[0]);
        }

        /// <summary>
        /// Must run exactly once after construction, because each later step reads fields set by
        /// the earlier ones.
        /// </summary>
        public void Initial()
        {
            DebugLog.WriteDbgLog2Outlog("overClockModel.Initial GetMemoryInfo");
            // Memory info does not depend on the other steps and only logs its own failures.
            GetMemoryInfo();

            DebugLog.WriteDbgLog2Outlog("overClockModel.Initial Read_package_WMI18");
            // Buffer 18 is decoded before the SDK read because Read_Value_FromXTU uses the
            // default_RatioN_From_WMI18 bytes. An IOException here is rethrown and ends Initial
            // before any defaults are set.
            Read_package_WMI18();

            DebugLog.WriteDbgLog2Outlog("overClockModel.Initial Read_Value_FromXTU");
            Read_Value_FromXTU();

            DebugLog.WriteDbgLog2Outlog("overClockModel.Initial Sorting_Default_Info");
            // Needs both the WMI18 fields and the SDK fields set by the two previous calls.
            Sorting_Default_Info();

            DebugLog.WriteDbgLog2Outlog("overClockModel.Initial Sorting_Current_Info");
            // Must follow the defaults, because its unsaved path copies them.
            Sorting_Current_Info();


            DebugLog.WriteDbgLog2Outlog("overClockModel.Initial update turbo max");
            // Recomputes turbo_max from the current ratio stored under key 29 (0x1D), replacing
            // the value set in Read_Value_FromXTU. For example, ratio 48 with reference 100 gives
            // 4800. The cast truncates rather than rounds, and if key 29 is absent the earlier
            // value stays.
            foreach (KeyValuePair<decimal, decimal> pair in Current_Ratio)
            {
                if (pair.Key == 29)
                {
                    turbo_max = (int)(pair.Value * reference);
                }
            }

        }
        /// <summary>
        /// Passes the SDK service library's compatibility issue list straight through.
        /// </summary>
        public List<string> GetPlatformCompatibilityIssues()
        {
            return serviceInfoLibrary.ListPlatformCompatibilityIssues();
        }

        /// <summary>
        /// Builds the read-only total "% Processor Time" counter, stores it in cpuCounter and
        /// returns that same instance. GetCPUTotalUsage uses a different category and counter.
        /// </summary>
        public PerformanceCounter InitialiseCPUCounter()
        {
            cpuCounter = new PerformanceCounter(
                "Processor",
                "% Processor Time",
                "_Total",
                true
                );

            return cpuCounter;
        }

        /// <summary>
        /// Returns a new read-only counter on each call; the caller owns it and must dispose it.
        /// </summary>
        public PerformanceCounter InitializeRAMCounter()
        {
            return new PerformanceCounter("Memory", "Available MBytes", true);
        }

        /// <summary>
        /// Totals the capacity of form factor 12 modules and turns it into GB text. If a WMI query
        /// or cast fails, the failure is logged and whatever was summed before it is still stored
        /// below.
        /// </summary>
        private void GetMemoryInfo()
        {
            UInt64 totalPhysicalMemory = 0;
            
            // The reset lets the max-speed scan start fresh, while Manufacturer keeps whatever it
            // last held.
            MyGarneliaMemory.Speed = 0;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection modules = searcher.Get())
                {
                    foreach (ManagementObject quear in modules)
                    {
                        // These casts unbox the WMI values directly, so FormFactor must arrive as
                        // UInt16 and Capacity as UInt64, or an InvalidCastException goes to the
                        // catch.
                        if ((UInt16)quear["FormFactor"] == 12)
                        { // SDIMM
                            UInt64 capacity = (UInt64)quear["Capacity"];
                            // Integer division, so 8589934592 bytes becomes 8192 MB, and anything
                            // under 1 MB counts as 0.
                            capacity /= (1024 * 1024); // B to MB
                            totalPhysicalMemory += capacity;
                            MyGarneliaMemory.Manufacturer = (String)quear["Manufacturer"];
                            int Speed = Convert.ToInt32(quear["Speed"].ToString());
                            // Keeps the larger speed, so modules at 3200 and 2933 leave 3200;
                            // Manufacturer is simply the last matching module's.
                            if (!(Speed < MyGarneliaMemory.Speed))
                                MyGarneliaMemory.Speed = Speed;
                        }
                        memory_speed_max = Convert.ToInt32(quear["ConfiguredClockSpeed"].ToString());
                        // Each enumerated object is disposed as soon as its properties have been
                        // read.
                        quear.Dispose();
                    }
                }
            }
            catch(Exception Ex)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC_BG, GetMemoryInfo excption = " + Ex.Message);
            }

            MyGarneliaMemory.Capacity = totalPhysicalMemory;
            // Converts MB to GB with at most two decimals: 16384 gives "16" and 12800 gives
            // "12.5". With no matching modules the text is "0".
            myMemoryData.size = Math.Round((totalPhysicalMemory/1024.0), 2).ToString("#0.##");
        }


        /// <summary>
        /// Decodes DCHU buffer 18 into the *_From_WMI18 fields. Multi-byte values are
        /// little-endian; for example, bytes 8..11 of 0x10, 0x27, 0, 0 give 10000. Only IOException
        /// is caught; it is logged when its Source is set and then rethrown.
        /// </summary>
        private void Read_package_WMI18()
        {
            string debug_string = "";
            UInt32 Temp = 0;
            try
            {

                // The fixed offsets below reach byte 224, and the call receives a ref to element
                // 0, so the array has to be at least as large as what the call fills.
                byte[] data = new byte[256];
                DCHU.GetDCHU_Data_Buffer(18, ref data[0]);

                // The version word is taken from bytes 0 and 1.
                Memory_Version_From_WMI18 = (UInt16)((data[1] << 8) + data[0]);

                // PL1 may arrive in one of three scales, and the divisions bring each to whole
                // units: 45000000 → 45, 45000 → 45, 45 → 45. Integer division truncates, so 45500
                // → 45.
                Temp = (UInt32)((data[11] << 24) + (data[10] << 16) + (data[9] << 8) + data[8]);
                if (Temp > 1000000)
                    PL1_Default_From_WMI18 = Convert.ToInt32(Temp / 1000000);
                else if (Temp > 1000)
                    PL1_Default_From_WMI18 = Convert.ToInt32(Temp / 1000);
                else
                    PL1_Default_From_WMI18 = Convert.ToInt32(Temp);
                debug_string += "CPUOC_BG, Read_package_WMI18, PL1 temp=" + Temp.ToString() + ", ocInfo.PL1_Default_From_WMI18=" + PL1_Default_From_WMI18.ToString() + "\r\n";

                // Same three-scale rule as PL1, read from bytes 12..15.
                Temp = (UInt32)((data[15] << 24) + (data[14] << 16) + (data[13] << 8) + data[12]);
                if (Temp > 1000000)
                    PL2_Default_From_WMI18 = Convert.ToInt32(Temp / 1000000);
                else if (Temp > 1000)
                    PL2_Default_From_WMI18 = Convert.ToInt32(Temp / 1000);
                else
                    PL2_Default_From_WMI18 = Convert.ToInt32(Temp);
                debug_string += "CPUOC_BG, Read_package_WMI18, PL2 temp=" + Temp.ToString() + ", ocInfo.PL2_Default_From_WMI18=" + PL2_Default_From_WMI18.ToString() + "\r\n";

                // Three consecutive words at 16..21: voltage unit, current voltage and default
                // voltage, all kept raw.
                Memory_Voltage_Uint_From_WMI18 = (UInt16)((data[17] << 8) + data[16]);
                Memory_Current_Voltage_From_WMI18 = (UInt16)((data[19] << 8) + data[18]);
                Memory_Default_Voltage_From_WMI18 = (UInt16)((data[21] << 8) + data[20]);

                Memory_Voltage_Support_Value_From_WMI18 = new List<UInt16>();
                // Reads twelve 16-bit words at offsets 22..45 and drops zero words, so the list
                // holds only nonzero entries, in buffer order.
                for (int i = 22; i < 46; i += 2)
                {
                    UInt16 tmp = (UInt16)((data[i + 1] << 8) + data[i]);
                    if (tmp != 0)
                    {
                        Memory_Voltage_Support_Value_From_WMI18.Add(tmp);
                    }
                }

                Memory_XMP_Profile_From_WMI18 = new XMP[4];
                // The profiles start 32 bytes apart, and each uses the first 24 bytes of its
                // block.
                int[] nowIndex = { 48, 80, 112, 144 };
                for (int i = 0; i < 4; i++)
                {
                    int index = nowIndex[i];

                    // Each word is truncated to UInt16 and then widened into the UInt32 field.
                    Memory_XMP_Profile_From_WMI18[i].tCL = (UInt16)((data[index + 1] << 8) + data[index]);
                    Memory_XMP_Profile_From_WMI18[i].tRCD_tRP = (UInt16)((data[index + 3] << 8) + data[index + 2]);
                    Memory_XMP_Profile_From_WMI18[i].tRAS = (UInt16)((data[index + 5] << 8) + data[index + 4]);
                    Memory_XMP_Profile_From_WMI18[i].tCWL = (UInt16)((data[index + 7] << 8) + data[index + 6]);
                    Memory_XMP_Profile_From_WMI18[i].tFAW = (UInt16)((data[index + 9] << 8) + data[index + 8]);
                    Memory_XMP_Profile_From_WMI18[i].tREFI = (UInt16)((data[index + 11] << 8) + data[index + 10]);
                    Memory_XMP_Profile_From_WMI18[i].tRFC = (UInt16)((data[index + 13] << 8) + data[index + 12]);
                    Memory_XMP_Profile_From_WMI18[i].tRRD = (UInt16)((data[index + 15] << 8) + data[index + 14]);
                    Memory_XMP_Profile_From_WMI18[i].tRTP = (UInt16)((data[index + 17] << 8) + data[index + 16]);
                    Memory_XMP_Profile_From_WMI18[i].tWR = (UInt16)((data[index + 19] << 8) + data[index + 18]);
                    Memory_XMP_Profile_From_WMI18[i].tWTR = (UInt16)((data[index + 21] << 8) + data[index + 20]);
                    Temp = (UInt16)((data[index + 23] << 8) + data[index + 22]);
                    // A zero voltage word is replaced by 1200.
                    if (Temp == 0) Temp = 1200;
                    Memory_XMP_Profile_From_WMI18[i].tVoltage = Temp;
                }

                // Bit 15, tested below as bit 7 of byte 177, acts as a sign flag. When set, the
                // bit is cleared and the rest stays positive (0x8032 → 50); when clear, the value
                // is negated (0x0032 → -50).
                Temp = (UInt32)((data[177] << 8) + data[176]);
                if (((data[177] >> 7) & 0x01) == 1)
                {
                    UInt32 tmp = Temp ^ 0x8000;
                    CPU_default_voltage_offset_From_WMI18 = (int)tmp;
                }
                else
                {
                    CPU_default_voltage_offset_From_WMI18 = (int)Temp * -1;
                }
                debug_string += "CPUOC_BG, Read_package_WMI18, CPU Volt Offset Default temp=" + Temp.ToString() + ", ocInfo.CPU_default_voltage_offset_From_WMI18=" + CPU_default_voltage_offset_From_WMI18.ToString() + "\r\n";



                // The GT offset is always negated, so 30 in bytes 180..181 gives -30.
                Temp = (UInt32)((data[181] << 8) + data[180]);
                CPU_default_voltage_GT_offset_From_WMI18 = (int)Temp*-1;
                debug_string += "CPUOC_BG, Read_package_WMI18, GT Volt Offset Default temp=" + Temp.ToString() + ", ocInfo.CPU_default_voltage_GT_offset_From_WMI18=" + CPU_default_voltage_GT_offset_From_WMI18.ToString() + "\r\n";


                // The PL time word starts at odd offset 219, right after the ratio bytes.
                Temp = (UInt32)((data[220] << 8) + data[219]);
                PLTime_Default_From_WMI18 = Temp;
                debug_string += "CPUOC_BG, Read_package_WMI18, PL Time temp=" + Temp.ToString() + ", ocInfo.PLTime_Default_From_WMI18=" + PLTime_Default_From_WMI18.ToString() +"\r\n";

                // All four bytes at 0xFF mark auto. The raw value is still stored, and
                // Sorting_Default_Info then turns it into -1 through its unchecked int cast.
                Temp = (UInt32)((data[224] << 24) + (data[223] << 16) + (data[222] << 8) + data[221]);
                VR_Default_From_WMI18 = Temp;
                debug_string += "CPUOC_BG, Read_package_WMI18, VR temp=" + Temp.ToString() + ", ocInfo.VR_Default_From_WMI18=" + VR_Default_From_WMI18.ToString() + "\r\n";
                if (VR_Default_From_WMI18 == 0xFFFFFFFF)
                {
                    Default_VRAuto_From_WMI18 = true;
                }

                // Byte 212 is skipped between ratio 4 and ratio 5.
                default_Ratio1_From_WMI18 = data[208];
                default_Ratio2_From_WMI18 = data[209];
                default_Ratio3_From_WMI18 = data[210];
                default_Ratio4_From_WMI18 = data[211];
                default_Ratio5_From_WMI18 = data[213];
                default_Ratio6_From_WMI18 = data[214];
                default_Ratio7_From_WMI18 = data[215];
                default_Ratio8_From_WMI18 = data[216];
                default_Ratio9_From_WMI18 = data[217];
                default_Ratio10_From_WMI18 = data[218];
            }
            catch (IOException Ex)
            {
                if (Ex.Source != null)
                    DebugLog.WriteDbgLog2Inlog("CPUOC, Read_package_WMI18 IOException: " + Ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Reads the SDK tuning controls into the *_From_XTU fields, fills Default_Ratio, sets
        /// turbo_min and turbo_max, and reports core counts to DCHU. ServiceInfo needs an element 0
        /// and TuningControls must be non-null. A missing single control is logged and skipped; the
        /// voltage runs instead stop at their first missing Id.
        /// </summary>
        private void Read_Value_FromXTU()
        {

            decimal ActiveValue = 0;

            decimal DefaultValue;

            List<decimal> SupportedValues = new List<decimal>();

            // model_name is later sliced by GetCPUGeneration.
            model_name = ServiceInfo[0].Data;


            // Without control 0, the CIM MaxClockSpeed is used, which is a frequency rather than a
            // ratio; the turbo_min branch below treats the two cases differently.
            if (TuningControls.Find(x => x.Id == 0x00) != null)
            {
                ActiveValue = TuningControls.Find(x => x.Id == 0x00).ActiveValue;
            }
            else
            {
                ActiveValue = GetCPU_Max_NonTurbo();
            }

            // Falls back to 100 when reference is still 0 at this point.
            if (reference == 0)
                reference = 100;


            // Control 0 gives a ratio, so it is multiplied and rounded: 28 × 100 = 2800. The CIM
            // fallback is cut down to a multiple of 100: 2808 → 28 → 2800.
            if (TuningControls.Find(x => x.Id == 0x00) != null)
            {
                turbo_min = (int)Math.Round(reference * ActiveValue, 0);
            }
            else
            {
                turbo_min = (int)(ActiveValue / 100) * 100;
            }

            
            if (TuningControls.Find(x => x.Id == 0x30) != null)
            {
                SupportedValues = TuningControls.Find(x => x.Id == 0x30).SupportedValues;
                DefaultValue = TuningControls.Find(x => x.Id == 0x30).DefaultValue;

                // Entries equal to decimal.MaxValue are removed before the first remaining value
                // becomes PL1_Min_From_XTU. At least one other entry must remain, or index 0
                // throws.
                for (int i = 0; i < SupportedValues.Count; i++)
                {
                    if (SupportedValues[i].ToString().Equals("79228162514264337593543950335"))
                    {
                        SupportedValues.RemoveAt(i);
                    }
                }
                PL1_Min_From_XTU = (int)SupportedValues[0];
                PL1_Default_From_XTU = (int)DefaultValue;
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 48 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x42) != null)
            {
                DefaultValue = TuningControls.Find(x => x.Id == 0x42).DefaultValue;

                // The decimal default is truncated to int before being stored as float, so 28.5
                // becomes 28.
                PLTime_Default_From_XTU = (int)DefaultValue;
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 66 == null");
            }

            // PL2 is read only when controls 0x31 and 0x2F both exist, and the value comes from
            // 0x2F.
            if (TuningControls.Find(x => x.Id == 0x31) != null)
            {
                if (TuningControls.Find(x => x.Id == 0x2F) != null)
                {
                    DefaultValue = TuningControls.Find(x => x.Id == 0x2F).DefaultValue;

                    PL2_Default_From_XTU = (int)DefaultValue;
                }
                else
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 47 == null");
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 49 == null");
            }

            // If control 0x66 exists, the auto flag is forced to false and its default becomes the
            // VR value; otherwise both keep their prior values.
            if (TuningControls.Find(x => x.Id == 0x66) != null)
            {
                SupportedValues = TuningControls.Find(x => x.Id == 0x66).SupportedValues;
                DefaultValue = TuningControls.Find(x => x.Id == 0x66).DefaultValue;

                CPU_VR_Auto_Default_From_XTU = false;
                CPU_VR_Default_From_XTU = (int)DefaultValue;
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 102 == null");
            }

            // cpu_v takes the default of control 0x8C and is the baseline every later override
            // entry is measured against. If 0x8C is missing it stays 0, and the later runs store
            // -default × 1000.
            decimal cpu_v = 0;
            decimal core_v;
            // Each run stops at the first Id without a control, so only an unbroken block from the
            // start Id is read.
            for (uint Id = 0x8C; Id <= 0xA3; Id++)
            {
                if (TuningControls.Find(x => (x.Id == Id)) != null)
                {
                    DefaultValue = TuningControls.Find(x => x.Id == Id).DefaultValue;
                    if (Id == 0x8C)
                    {
                        P1_Voltage_Override_Default_From_XTU = (float)DefaultValue;
                        cpu_v = DefaultValue;
                    }
                    else { 
                        // Stored as (baseline − default) × 1000: 1.25 and 1.20 give 50.
                        // Convert.ToInt16 rounds half to even and throws OverflowException outside
                        // −32768..32767.
                        core_v = decimal.Subtract(cpu_v, DefaultValue);
                        short tmp = Convert.ToInt16(core_v*1000);
                        Other_Cores_Voltage_Override_Default_From_XTU.Add(Id, tmp);
                        
                    }
                }
                else
                {
                    break;
                }
            }


            // All override runs fill one dictionary, so an Id reached by two runs makes Add throw
            // ArgumentException.
            for (uint Id = 0x7D0; Id <= 0xFFF; Id++)
            {
                if (TuningControls.Find(x => (x.Id == Id)) != null)
                {
                    DefaultValue = TuningControls.Find(x => x.Id == Id).DefaultValue;
                    core_v = decimal.Subtract(cpu_v, DefaultValue);
                    short tmp = Convert.ToInt16(core_v * 1000);
                    Other_Cores_Voltage_Override_Default_From_XTU.Add(Id, tmp);

                }
                else
                {
                    break;
                }
            }

            for (uint Id = 0x9C4; Id <= 0xBB7; Id++)
            {
                if (TuningControls.Find(x => x.Id == Id) != null)
                {
                    DefaultValue = TuningControls.Find(x => x.Id == Id).DefaultValue;
                    core_v = decimal.Subtract(cpu_v, DefaultValue);
                    short tmp = Convert.ToInt16(core_v * 1000);
                    Other_Cores_Voltage_Override_Default_From_XTU.Add(Id, tmp);

                }
                else
                {
                    break;
                }
            }

            // Active offsets are scaled by 1000, so −0.05 becomes −50; a 0 skips the multiply and
            // stays 0.
            for (uint Id = 0xA4; Id <= 0xBB; Id++)
            {
                if (TuningControls.Find(x => x.Id == Id) != null)
                {
                    ActiveValue = TuningControls.Find(x => x.Id == Id).ActiveValue;
                    if (ActiveValue != 0)
                    {
                        ActiveValue = ActiveValue * 1000;
                    }
                    Core_Voltage_Offset_Active_From_XTU.Add(Id, ActiveValue);
                }
                else
                {
                    break;
                }
            }

            for (uint Id = 0xBB8; Id <= 0xFFF; Id++)
            {
                if (TuningControls.Find(x => x.Id == Id) != null)
                {
                    ActiveValue = TuningControls.Find(x => x.Id == Id).ActiveValue;
                    if (ActiveValue != 0)
                    {
                        ActiveValue = ActiveValue * 1000;
                    }
                    Core_Voltage_Offset_Active_From_XTU.Add(Id, ActiveValue);
                }
                else
                {
                    break;
                }
            }

            for (uint Id = 0xDAC; Id <= 0xF9F; Id++)
            {
                if (TuningControls.Find(x => x.Id == Id) != null)
                {
                    ActiveValue = TuningControls.Find(x => x.Id == Id).ActiveValue;
                    if (ActiveValue != 0)
                    {
                        ActiveValue = ActiveValue * 1000;
                    }
                    Core_Voltage_Offset_Active_From_XTU.Add(Id, ActiveValue);
                }
                else
                {
                    break;
                }
            }


            // Each ratio control found adds one to its group's count, so the counts reflect how
            // many of these Ids exist rather than any value read.
            int PCoreNumber = 0;
            int ECoreNumber = 0;
            if (TuningControls.Find(x => x.Id == 0x1D) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1D).ActiveValue;
                SupportedValues = TuningControls.Find(x => x.Id == 0x1D).SupportedValues;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1D).DefaultValue;
                // A nonzero buffer-18 byte wins over the SDK default. Control 0x1D also sets
                // turbo_max, rounded: byte 50 × reference 100 = 5000.
                if (default_Ratio1_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x1D, default_Ratio1_From_WMI18);
                    turbo_max = (int)Math.Round(reference * default_Ratio1_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x1D, DefaultValue);
                    turbo_max = (int)Math.Round(reference * DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 29 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1E) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1E).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1E).DefaultValue;
                if (default_Ratio2_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x1E, default_Ratio2_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x1E, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 30 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1F) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1F).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1F).DefaultValue;
                if (default_Ratio3_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x1F, default_Ratio3_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x1F, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 31 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x20) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x20).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x20).DefaultValue;
                // Unlike the other blocks, this fallback uses the control's active value, not its
                // default.
                if (default_Ratio4_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x20, default_Ratio4_From_WMI18);
                }
                else
                {
                    //可能 8P0 E4
                    Default_Ratio.Add(0x20, ActiveValue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 32 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x2A) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x2A).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x2A).DefaultValue;
                if (default_Ratio5_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x2A, default_Ratio5_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x2A, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x2A == null");
            }

            if (TuningControls.Find(x => x.Id == 0x2B) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x2B).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x2B).DefaultValue;
                if (default_Ratio6_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x2B, default_Ratio6_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x2B, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x2B == null");
            }

            if (TuningControls.Find(x => x.Id == 0x60) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x60).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x60).DefaultValue;
                if (default_Ratio7_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x60, default_Ratio7_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x60, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x60 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x61) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x61).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x61).DefaultValue;
                if (default_Ratio8_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x61, default_Ratio8_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x61, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x61 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x6B) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x6B).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x6B).DefaultValue;
                if (default_Ratio9_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x6B, default_Ratio9_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x6B, DefaultValue);
                }

            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x6b == null");
            }

            if (TuningControls.Find(x => x.Id == 0x6C) != null)
            {
                PCoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x6C).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x6C).DefaultValue;
                if (default_Ratio10_From_WMI18 != 0)
                {
                    Default_Ratio.Add(0x6C, default_Ratio10_From_WMI18);
                }
                else
                {
                    Default_Ratio.Add(0x6C, DefaultValue);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x6c == null");
            }

            // Controls 0x1194..0x11A3 have no buffer-18 override and always take the SDK default.
            if (TuningControls.Find(x => x.Id == 0x1194) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1194).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1194).DefaultValue;
                Default_Ratio.Add(0x1194, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x1194 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1195) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1195).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1195).DefaultValue;
                Default_Ratio.Add(0x1195, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x1195 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1196) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1196).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1196).DefaultValue;
                Default_Ratio.Add(0x1196, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x1196 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1197) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1197).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1197).DefaultValue;
                Default_Ratio.Add(0x1197, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x1197 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1198) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1198).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1198).DefaultValue;
                Default_Ratio.Add(0x1198, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x1198 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x1199) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x1199).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x1199).DefaultValue;
                Default_Ratio.Add(0x1199, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x1199 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x119A) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x119A).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x119A).DefaultValue;
                Default_Ratio.Add(0x119A, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x119a == null");
            }

            if (TuningControls.Find(x => x.Id == 0x119B) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x119B).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x119B).DefaultValue;
                Default_Ratio.Add(0x119B, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x119b == null");
            }

            if (TuningControls.Find(x => x.Id == 0x119C) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x119C).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x119C).DefaultValue;
                Default_Ratio.Add(0x119C, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x119c == null");
            }

            if (TuningControls.Find(x => x.Id == 0x119D) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x119D).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x119D).DefaultValue;
                Default_Ratio.Add(0x119D, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x119d == null");
            }

            if (TuningControls.Find(x => x.Id == 0x119E) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x119E).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x119E).DefaultValue;
                Default_Ratio.Add(0x119E, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x119e == null");
            }

            if (TuningControls.Find(x => x.Id == 0x119F) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x119F).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x119F).DefaultValue;
                Default_Ratio.Add(0x119F, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x119f == null");
            }

            if (TuningControls.Find(x => x.Id == 0x11A0) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x11A0).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x11A0).DefaultValue;
                Default_Ratio.Add(0x11A0, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x11a0 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x11A1) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x11A1).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x11A1).DefaultValue;
                Default_Ratio.Add(0x11A1, DefaultValue);

            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x11a1 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x11A2) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x11A2).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x11A2).DefaultValue;
                Default_Ratio.Add(0x11A2, DefaultValue);
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x11a2 == null");
            }

            if (TuningControls.Find(x => x.Id == 0x11A3) != null)
            {
                ECoreNumber++;
                ActiveValue = TuningControls.Find(x => x.Id == 0x11A3).ActiveValue;
                DefaultValue = TuningControls.Find(x => x.Id == 0x11A3).DefaultValue;
                Default_Ratio.Add(0x11A3, DefaultValue);

            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, x.Id == 0x11a3 == null");
            }

            


            // The counts are sent after all ratio blocks; each is 0 when none of its group's
            // controls exist.
            DCHU.SetPerformanceCoreNumber(PCoreNumber);
            DCHU.SetEfficientCoreNumber(ECoreNumber);
            DebugLog.WriteDbgLog2Outlog("CPUOC_BG, LoadTuningControl, PCoreNumber= "+ PCoreNumber.ToString() + ", ECoreNumber="+ECoreNumber.ToString());
        }

        /// <summary>
        /// Runs a PowerShell pipeline for CIM_Processor.MaxClockSpeed. With several processor
        /// instances the last result wins, and 0 is returned when none come back; a non-numeric
        /// result makes Convert throw.
        /// </summary>
        private int GetCPU_Max_NonTurbo()
        {
            int MaxClockSpeed = 0;
            using (PowerShell powerShell = PowerShell.Create())
            {
                powerShell.AddScript(@"(Get-CimInstance CIM_Processor).MaxClockSpeed");
                foreach (var result in powerShell.Invoke())
                {
                    MaxClockSpeed = System.Convert.ToInt32(result.ToString());
                }
            }
            return MaxClockSpeed;
        }

        /// <summary>
        /// Picks each default from a nonzero buffer-18 value first, else from the SDK value. The P1
        /// and per-core overrides always come from the SDK, and the GT offset always from the
        /// buffer.
        /// </summary>
        private void Sorting_Default_Info()
        {
            // read from WMI18 first
            if (PL1_Default_From_WMI18 != 0)
                Default_PL1 = PL1_Default_From_WMI18;
            else
                Default_PL1 = PL1_Default_From_XTU;

            // The uint PL time converts to float implicitly, while the SDK fallback is already
            // float.
            if (PLTime_Default_From_WMI18 != 0)
                Default_PLTime = PLTime_Default_From_WMI18;
            else
                Default_PLTime = PLTime_Default_From_XTU;

            if (PL2_Default_From_WMI18 != 0)
                Default_PL2 = PL2_Default_From_WMI18;
            else
                Default_PL2 = PL2_Default_From_XTU;

            // Auto comes from the buffer's all-ones marker, else from the SDK field, which is
            // false whenever control 0x66 exists and also when it does not.
            if (Default_VRAuto_From_WMI18)
                Default_CPU_VR_Auto = true;
            else
                Default_CPU_VR_Auto = CPU_VR_Auto_Default_From_XTU;

            // The auto marker 0xFFFFFFFF is nonzero, so it is taken here and the unchecked cast
            // gives -1.
            if (VR_Default_From_WMI18 != 0)
                Default_CPU_VR = (int)VR_Default_From_WMI18;
            else
                Default_CPU_VR = CPU_VR_Default_From_XTU;

            // A nonzero buffer offset is copied to every Id the SDK reported, for example -50 for
            // each. With no SDK Ids the dictionary stays empty.
            if (CPU_default_voltage_offset_From_WMI18 != 0)
            {
                foreach (KeyValuePair<decimal, decimal> kv in Core_Voltage_Offset_Active_From_XTU)
                {
                    Default_Core_Voltage_Offset.Add(kv.Key, CPU_default_voltage_offset_From_WMI18);
                }
            }
            else
            {
                // This assigns the same dictionary object, so Default_Core_Voltage_Offset and
                // Core_Voltage_Offset_Active_From_XTU share entries from here on; the same holds
                // for the override dictionary below.
                Default_Core_Voltage_Offset = Core_Voltage_Offset_Active_From_XTU;
            }

            Default_P1_Voltage_Override = P1_Voltage_Override_Default_From_XTU;
            Default_Other_Cores_Voltage_Override = Other_Cores_Voltage_Override_Default_From_XTU;
            Default_Voltage_GT = CPU_default_voltage_GT_offset_From_WMI18;
            
        }
        /// <summary>
        /// Chooses the current values: from DCHU getters when GetIsSaved returns 1, otherwise by
        /// reusing the defaults.
        /// </summary>
        private void Sorting_Current_Info()
        {
            int IsSaved = dchuModel.GetIsSaved();
            if (IsSaved == 1)
            {
                Current_PL1 = DCHU.GetPowerLimit1CurrentValue();
                Current_PL2 = DCHU.GetPowerLimit2CurrentValue();
                Current_PLTime = DCHU.GetPowerLimitTimeValue();
                // Only a return of 1 counts as auto.
                if (DCHU.GetCPUVRAuto() == 1)
                    Current_CPU_VR_Auto = true;
                else
                    Current_CPU_VR_Auto = false;    // 0 or 2
                Current_CPU_VR = DCHU.GetCPUVRCurrentValue();
                // These helpers call Add on the Current_* dictionaries, which on the first Initial
                // are still the empty ones from the field initialisers.
                GetCurrentVoltageOffsetFromInsydeBuffer();
                GetCurrentOverrideVoltageFromInsydeBuffer();
                Current_Voltage_GT = DCHU.GetGraphicsVoltage();
                GetCurrentRatioFromInsydeBuffer();
                

            }
            else
            {
                Current_PL1 = Default_PL1;
                Current_PL2 = Default_PL2;
                Current_PLTime = Default_PLTime;
                Current_CPU_VR_Auto = Default_CPU_VR_Auto;
                Current_CPU_VR = Default_CPU_VR;
                // From here on, the Current_* dictionaries are the same objects as the Default_*
                // ones, so a write through either field shows in both.
                Current_Cores_Voltage_Offset = Default_Core_Voltage_Offset;
                Current_P1_Voltage_Override = Default_P1_Voltage_Override;
                Current_Other_Cores_Voltage_Override = Default_Other_Cores_Voltage_Override;
                Current_Voltage_GT = Default_Voltage_GT;
                Current_Ratio = Default_Ratio;
            }
        }

        /// <summary>
        /// Reads a fixed set of 26 Ids no matter which controls the SDK listed: 164..173
        /// (0xA4..0xAD) and 0xDAC..0xDBB. These match the start Ids of two active-offset runs in
        /// Read_Value_FromXTU.
        /// </summary>
        private void GetCurrentVoltageOffsetFromInsydeBuffer()
        {
            int tmp = 0;
            tmp = DCHU.GetCoreVoltageOffset(164);
            Current_Cores_Voltage_Offset.Add(164, tmp);
            tmp = DCHU.GetCoreVoltageOffset(165);
            Current_Cores_Voltage_Offset.Add(165, tmp);

            tmp = DCHU.GetCoreVoltageOffset(166);
            Current_Cores_Voltage_Offset.Add(166, tmp);
            tmp = DCHU.GetCoreVoltageOffset(167);
            Current_Cores_Voltage_Offset.Add(167, tmp);

            tmp = DCHU.GetCoreVoltageOffset(168);
            Current_Cores_Voltage_Offset.Add(168, tmp);
            tmp = DCHU.GetCoreVoltageOffset(169);
            Current_Cores_Voltage_Offset.Add(169, tmp);

            tmp = DCHU.GetCoreVoltageOffset(170);
            Current_Cores_Voltage_Offset.Add(170, tmp);
            tmp = DCHU.GetCoreVoltageOffset(171);
            Current_Cores_Voltage_Offset.Add(171, tmp);

            tmp = DCHU.GetCoreVoltageOffset(172);
            Current_Cores_Voltage_Offset.Add(172, tmp);
            tmp = DCHU.GetCoreVoltageOffset(173);
            Current_Cores_Voltage_Offset.Add(173, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDAC);
            Current_Cores_Voltage_Offset.Add(0xDAC, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDAD);
            Current_Cores_Voltage_Offset.Add(0xDAD, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDAE);
            Current_Cores_Voltage_Offset.Add(0xDAE, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDAF);
            Current_Cores_Voltage_Offset.Add(0xDAF, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDB0);
            Current_Cores_Voltage_Offset.Add(0xDB0, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDB1);
            Current_Cores_Voltage_Offset.Add(0xDB1, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDB2);
            Current_Cores_Voltage_Offset.Add(0xDB2, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDB3);
            Current_Cores_Voltage_Offset.Add(0xDB3, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDB4);
            Current_Cores_Voltage_Offset.Add(0xDB4, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDB5);
            Current_Cores_Voltage_Offset.Add(0xDB5, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDB6);
            Current_Cores_Voltage_Offset.Add(0xDB6, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDB7);
            Current_Cores_Voltage_Offset.Add(0xDB7, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDB8);
            Current_Cores_Voltage_Offset.Add(0xDB8, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDB9);
            Current_Cores_Voltage_Offset.Add(0xDB9, tmp);

            tmp = DCHU.GetCoreVoltageOffset(0xDBA);
            Current_Cores_Voltage_Offset.Add(0xDBA, tmp);
            tmp = DCHU.GetCoreVoltageOffset(0xDBB);
            Current_Cores_Voltage_Offset.Add(0xDBB, tmp);
        }
        
        /// <summary>
        /// Reads the P1 override plus a fixed 25 Ids: 141..149 (0x8D..0x95) and 0x9C4..0x9D3. These
        /// line up with the Ids used by the override runs in Read_Value_FromXTU.
        /// </summary>
        private void GetCurrentOverrideVoltageFromInsydeBuffer()
        {
            short tmp = 0;
            Current_P1_Voltage_Override= DCHU.GetP1OverrideVoltageValue();

            tmp = DCHU.GetOtherOverrideVoltageValue(141);
            Current_Other_Cores_Voltage_Override.Add(141, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(142);
            Current_Other_Cores_Voltage_Override.Add(142, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(143);
            Current_Other_Cores_Voltage_Override.Add(143, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(144);
            Current_Other_Cores_Voltage_Override.Add(144, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(145);
            Current_Other_Cores_Voltage_Override.Add(145, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(146);
            Current_Other_Cores_Voltage_Override.Add(146, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(147);
            Current_Other_Cores_Voltage_Override.Add(147, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(148);
            Current_Other_Cores_Voltage_Override.Add(148, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(149);
            Current_Other_Cores_Voltage_Override.Add(149, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9C4);
            Current_Other_Cores_Voltage_Override.Add(0x9C4, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9C5);
            Current_Other_Cores_Voltage_Override.Add(0x9C5, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9C6);
            Current_Other_Cores_Voltage_Override.Add(0x9C6, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9C7);
            Current_Other_Cores_Voltage_Override.Add(0x9C7, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9C8);
            Current_Other_Cores_Voltage_Override.Add(0x9C8, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9C9);
            Current_Other_Cores_Voltage_Override.Add(0x9C9, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9CA);
            Current_Other_Cores_Voltage_Override.Add(0x9CA, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9CB);
            Current_Other_Cores_Voltage_Override.Add(0x9CB, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9CC);
            Current_Other_Cores_Voltage_Override.Add(0x9CC, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9CD);
            Current_Other_Cores_Voltage_Override.Add(0x9CD, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9CE);
            Current_Other_Cores_Voltage_Override.Add(0x9CE, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9CF);
            Current_Other_Cores_Voltage_Override.Add(0x9CF, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9D0);
            Current_Other_Cores_Voltage_Override.Add(0x9D0, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9D1);
            Current_Other_Cores_Voltage_Override.Add(0x9D1, tmp);
            tmp = DCHU.GetOtherOverrideVoltageValue(0x9D2);
            Current_Other_Cores_Voltage_Override.Add(0x9D2, tmp);

            tmp = DCHU.GetOtherOverrideVoltageValue(0x9D3);
            Current_Other_Cores_Voltage_Override.Add(0x9D3, tmp);


        }

        /// <summary>
        /// Reads the same 26 ratio Ids that Read_Value_FromXTU uses for Default_Ratio, so both
        /// dictionaries have the same keys when every control exists.
        /// </summary>
        private void GetCurrentRatioFromInsydeBuffer()
        {
            int current_Ratio = 0;
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1D);
            Current_Ratio.Add(0x1D, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1E);
            Current_Ratio.Add(0x1E, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1F);
            Current_Ratio.Add(0x1F, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x20);
            Current_Ratio.Add(0x20, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x2A);
            Current_Ratio.Add(0x2A, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x2B);
            Current_Ratio.Add(0x2B, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x60);
            Current_Ratio.Add(0x60, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x61);
            Current_Ratio.Add(0x61, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x6B);
            Current_Ratio.Add(0x6B, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x6C);
            Current_Ratio.Add(0x6C, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1194);
            Current_Ratio.Add(0x1194, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1195);
            Current_Ratio.Add(0x1195, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1196);
            Current_Ratio.Add(0x1196, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1197);
            Current_Ratio.Add(0x1197, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1198);
            Current_Ratio.Add(0x1198, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1199);
            Current_Ratio.Add(0x1199, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119A);
            Current_Ratio.Add(0x119A, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119B);
            Current_Ratio.Add(0x119B, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119C);
            Current_Ratio.Add(0x119C, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119D);
            Current_Ratio.Add(0x119D, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119E);
            Current_Ratio.Add(0x119E, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119F);
            Current_Ratio.Add(0x119F, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x11A0);
            Current_Ratio.Add(0x11A0, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x11A1);
            Current_Ratio.Add(0x11A1, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x11A2);
            Current_Ratio.Add(0x11A2, current_Ratio);
            current_Ratio = DCHU.GetCPUCoreRatioCurrentValue(0x11A3);
            Current_Ratio.Add(0x11A3, current_Ratio);
        }

        /// <summary>
        /// Returns whole-percent CPU utility, or 0 on the first call. Each call builds a new
        /// counter and disposes it, but samples are kept in fields across calls.
        /// </summary>
        public int GetCPUTotalUsage()
        {
            int usage = 0;

            PerformanceCounter PC = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total");
            try
            {
                if (PC == null)
                {
                    DebugLog.WriteDbgLog2Inlog("w_arg254^C:\\WINDOWS\\System32\\cmd.exe LODCTR //R");
                    return -1;
                }
                else
                {
                    // A default sample has BaseValue 0, so this branch takes the first sample and
                    // stores it; the next call has a pair to compare.
                    if (newCpuUsageValue.BaseValue == 0)
                    {
                        newCpuUsageValue = PC.NextSample();
                        return 0;
                    }

                    oldCpuUsageValue = newCpuUsageValue;
                    newCpuUsageValue = PC.NextSample();

                    // Computes the rate between the stored and the new sample, which is why both
                    // must come from the same counter path.
                    float cpuUsage = CounterSample.Calculate(oldCpuUsageValue, newCpuUsageValue);
                    usage = (int)cpuUsage;

                    // Rounds half up by testing the first decimal digit: 42.5 × 10 = 425, and 425
                    // % 10 = 5 gives 43, while 42.49 gives 42.
                    if (((cpuUsage * 10) % 10) >= 5.0)
                    {
                        usage = (int)cpuUsage + 1;
                    }

                    // The result is clamped so callers never see more than 100.
                    if (usage > 100)
                    {
                        usage = 100;
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Disposing the counter leaves the stored samples intact, since CounterSample is a
                // struct copied into the fields.
                PC.Dispose();
            }
            return usage;
        }

        /// <summary>
        /// Builds the option list for one slider, with dataType picking the source. Unknown types
        /// return an empty list, and type 2 returns null when the control's list is null.
        /// </summary>
        public List<decimal> GetScaleDataList(int dataType)
        {
            List<decimal> scaleDataList = new List<decimal>();
            scaleDataList.Clear();
            switch (dataType)
            {
                case 1:
                    // Integer steps from the SDK minimum up to 330; a minimum of 15 gives 316
                    // entries. PL1_Min_From_XTU is 0 when control 0x30 was missing.
                    int Min = PL1_Min_From_XTU;
                    int Max = 330;
                    for (int i = Min; i <= Max; i++)
                    {
                        decimal index = Convert.ToDecimal(i);
                        scaleDataList.Add(index);
                    }
                    break;

                case 2:
                    List<decimal> lst_PL = new List<decimal>();
                    // Find must return a control here; only a null SupportedValues list is handled
                    // below.
                    lst_PL = TuningControls.Find(x => x.Id == 0x42).SupportedValues;
                    if (lst_PL == null)
                    {
                        DebugLog.WriteDbgLog2Inlog("CPUOC, GetDataList, x.Id == 66 == null");
                        return null;
                    }
                    for (int i = 0; i < lst_PL.Count; i++)
                    {
                        // Values equal to decimal.MaxValue are left out, compared by their text.
                        if (lst_PL[i].ToString() != "79228162514264337593543950335")
                            scaleDataList.Add(lst_PL[i]);
                    }
                    break;
                case 3:
                    // Gives 306 whole values from −50 to 255.
                    int min3 = -50;
                    int max3 = 255;
                    for (int i = min3; i <= max3; i += 1)
                    {
                        decimal val = Convert.ToDecimal(i);
                        scaleDataList.Add(val);
                    }
                    break;
                case 4:
                    // Gives 31 values from −200 to 100 in steps of 10; case 5 builds the same
                    // list.
                    int max4 = 100;
                    int min4 = -200;
                    for (int i = min4; i <= max4; i += 10)
                    {
                        decimal val4 = Convert.ToDecimal(i);
                        scaleDataList.Add(val4);
                    }
                    break;
                case 5:
                    int max5 = 100;
                    int min5 = -200;
                    for (int i = min5; i <= max5; i += 10)
                    {
                        decimal val5 = Convert.ToDecimal(i);
                        scaleDataList.Add(val5);
                    }
                    break;

                case 6:
                    // Prefers the supported values of control 0x1D, then those of 0x74; with
                    // neither, the list stays empty.
                    if (TuningControls.Find(x => x.Id == 0x1D) != null)
                    {
                        List<decimal> value = TuningControls.Find(x => x.Id == 0x1D).SupportedValues;
                        foreach (decimal i in value)
                        {
                            scaleDataList.Add(i);
                        }
                    }
                    else if (TuningControls.Find(x => x.Id == 0x74) != null)
                    {
                        List<decimal> value = TuningControls.Find(x => x.Id == 0x74).SupportedValues;
                        foreach (decimal i in value)
                        {
                            scaleDataList.Add(i);
                        }
                    }
                    else
                    {
                        DebugLog.WriteDbgLog2Outlog("CPUOC, GetDataList dataType unknown");
                    }
                    break;

                default:
                    break;
            }
            return scaleDataList;
        }

        /// <summary>
        /// Keeps every non-letter of the first 10 characters of model_name and parses the result as
        /// an int, so "AB12CD34EF" gives 1234. A kept symbol such as a bracket makes TryParse fail
        /// and return 0. model_name needs at least 10 characters or Substring throws.
        /// </summary>
        private int GetCPUGeneration()
        {
            int EMMA = 0;
            string ModelName = model_name.Substring(0, 10);
            string strItem = "";
            string strModelName = ModelName;
            foreach (char cItem in strModelName)
            {
                if (!Char.IsLetter(cItem))
                {
                    strItem += cItem.ToString();
                }
            }
            int.TryParse(strItem, out EMMA);
            return EMMA;
        }

        /// <summary>
        /// Builds 16 scale strings from 0.5 to 2 in steps of 0.1, then puts the translated
        /// "_Default" label first, for 17 entries.
        /// </summary>
        public List<string> GetScaleDataList()
        {
            List<string> scaleDataList = new List<string>();
            scaleDataList.Clear();

            float max = 2f;
            float min = 0.5f;
            // Looping over the integers 5..20 and dividing each by 10 avoids adding 0.1 to a float
            // again and again.
            int minToInt = (int)(min * 10);
            int maxToInt = (int)(max * 10);
            for (int i = minToInt; i <= maxToInt; i++)
            {
                float f = (float)i / 10;
                // Convert.ToString uses the current culture, so the separator may be a comma; 2.0
                // prints as "2".
                string a = Convert.ToString(f);
                scaleDataList.Add(a);
            }
            scaleDataList.Insert(0, TranslationLanguage("_Default"));
            return scaleDataList;
        }

        /// <summary>
        /// Searches the installed services for the exact, case-sensitive name XTU3SERVICE.
        /// </summary>
        public Boolean IsXTUServiceExist()
        {
            ServiceController[] scServices = ServiceController.GetServices();
            var findXTU = scServices.FirstOrDefault(s => s.ServiceName == "XTU3SERVICE");
            if (findXTU == null)
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC3.0, XTU Service not found");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls the service status every 100 ms and starts it when it is stopped. It returns true
        /// once the status reads Running, and false when it still does not after about 30 polls.
        /// </summary>
        public Boolean IsXTUServiceRunning()
        {
            int StartCount = 0;
            Boolean Flag = false;
            do
            {
                // Reading Status throws InvalidOperationException when the service is not
                // installed, so this relies on IsXTUServiceExist having returned true.
                using (ServiceController cpuocService = new ServiceController())
                {
                    cpuocService.ServiceName = "XTU3SERVICE";
                    if (cpuocService.Status == ServiceControllerStatus.Running)
                    {
                        Flag = true;
                        DebugLog.WriteDbgLog2Outlog("CPUOC3.0, XTU Service is RUNNING.");
                        return true;
                    }
                    else if (cpuocService.Status == ServiceControllerStatus.Stopped)
                    {
                        // Only a stopped service is started; pending states are left to finish
                        // while the loop sleeps.
                        cpuocService.Start();
                    }
                }
                // The post-increment check lets the body run 31 times, about 3.1 seconds of
                // sleeping at most; Flag is set only just before returning, so the exit is by
                // count.
                Thread.Sleep(100);
            }
            while (StartCount++ < 30 && Flag == false);

            DebugLog.WriteDbgLog2Outlog("CPUOC3.0, XTU Service not running");
            return false;
        }

        /// <summary>
        /// Looks up Text in mtlanguage.ini beside the executable, under the section for the chosen
        /// UI language, then under en-us if the result is the sentinel "null". If neither section
        /// has the key, "null" itself is returned.
        /// </summary>
        public string TranslationLanguage(string Text)
        {
            StringBuilder RetString = new StringBuilder(255);
            String Default = "null";
            int Size = 255;

            String Path = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\mtlanguage.ini";
            String Language;

            Garnelia.CleDef.UI_Language UILanguage = (Garnelia.CleDef.UI_Language)dchuModel.GetUILanguage();
            // The system setting uses the current culture name lower-cased, so "en-GB" becomes
            // "en-gb"; en_gb and unlisted values map to en-us.
            if (UILanguage == Garnelia.CleDef.UI_Language.system)
                Language = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
            else if (UILanguage == Garnelia.CleDef.UI_Language.en_us)
                Language = "en-us";
            else if (UILanguage == Garnelia.CleDef.UI_Language.en_gb)
                Language = "en-us";
            else if (UILanguage == Garnelia.CleDef.UI_Language.es)
                Language = "es";
            else if (UILanguage == Garnelia.CleDef.UI_Language.de)
                Language = "de";
            else if (UILanguage == Garnelia.CleDef.UI_Language.it)
                Language = "it";
            else if (UILanguage == Garnelia.CleDef.UI_Language.ja)
                Language = "ja";
            else if (UILanguage == Garnelia.CleDef.UI_Language.ko)
                Language = "ko";
            else if (UILanguage == Garnelia.CleDef.UI_Language.zh_cn)
                Language = "zh-cn";
            else if (UILanguage == Garnelia.CleDef.UI_Language.zh_tw)
                Language = "zh-tw";
            else if (UILanguage == Garnelia.CleDef.UI_Language.fr_fr)
                Language = "fr-fr";
            else if (UILanguage == Garnelia.CleDef.UI_Language.fr_ca)
                Language = "fr-ca";
            else if (UILanguage == Garnelia.CleDef.UI_Language.pt_br)
                Language = "pt-br";
            else if (UILanguage == Garnelia.CleDef.UI_Language.pt_pt)
                Language = "pt-pt";
            else if (UILanguage == Garnelia.CleDef.UI_Language.tr_tr)
                Language = "tr-tr";
            else if (UILanguage == Garnelia.CleDef.UI_Language.th_th)
                Language = "th-th";
            else if (UILanguage == Garnelia.CleDef.UI_Language.vi_vn)
                Language = "vi-vn";
            else if (UILanguage == Garnelia.CleDef.UI_Language.ru)
                Language = "ru";
            else if (UILanguage == Garnelia.CleDef.UI_Language.ja_ep)
                Language = "ja-ep";
            else
                Language = "en-us";
            // Reads at most 254 characters plus the terminator into the 255-capacity builder.
            GetPrivateProfileString(Language, Text, Default, RetString, Size, Path);
            if (RetString.ToString().Equals("null"))
            {
                // The builder is reused; this call overwrites its content.
                GetPrivateProfileString("en-us", Text, Default, RetString, Size, Path);
            }
            return RetString.ToString();
        }

        /// <summary>
        /// Looks up the control's RequiresReboot flag, hands it both to the caller and to Tune, and
        /// returns the TuningResult through its explicit bool conversion. ID must be in
        /// TuningControls, or Find returns null and the property access throws.
        /// </summary>
        public bool Write_XTU(uint ID, decimal value, out bool rebootRequired)
        {
            rebootRequired = TuningControls.Find(x => x.Id == ID).RequiresReboot;
            TuningResult tuningResult = SetTuning.Tune(ID, value, rebootRequired);

            return (bool)tuningResult;
        }


        /// <summary>
        /// Scans Default_Ratio linearly. It returns 0 when the Id has no entry, which callers
        /// cannot tell apart from a stored 0.
        /// </summary>
        public decimal GetCoreRatioDefault(decimal id)
        {
            foreach (KeyValuePair<decimal, decimal> kv in Default_Ratio)
            {
                if (kv.Key == id)
                    return kv.Value;
            }
            return 0;
        }
    }
}
