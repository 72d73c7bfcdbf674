/*
 * Gathers CPU power, voltage and core-ratio tuning data and memory details from the Intel
 * overclocking SDK's tuning and monitor controls, from a 256-byte buffer returned by
 * DCHU.GetDCHU_Data_Buffer, from WMI and from PowerShell, and merges them into private snapshot
 * structs. init must run first: it creates the ratio lists and obtains the SDK objects. It then
 * reads the memory modules, decodes the buffer into ocInfo's WMI18 fields, reads the
 * tuning-control defaults, derives clock limits and merges the defaults. That order matters
 * because nonzero buffer ratios override control defaults, the Core 1 ratio read from the controls
 * feeds the turbo maximum, and the module speed backs up the monitor's memory maximum. Callers
 * then read copies through the Organize methods, get value lists through GetDataList, and edit
 * current core ratios by control id.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Intel.Overclocking.SDK.ServiceInfo;
using Intel.Overclocking.SDK.Tuning;
using Intel.Overclocking.SDK.Monitoring;
using System.Management.Automation;
using System.IO;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;
using System.Diagnostics;
using ConsoleCPUOC_Background;
using CPUOC_Background.Model;

namespace CC.SystemMonitor
{
    /// <summary>
    /// Each instance keeps its snapshots in private structs that init fills. Before init,
    /// TuningControls is null, so Get_First_INFO, SetDataList and GetDataList types 2 and 6 throw
    /// NullReferenceException from their Find calls.
    /// </summary>
    class CPU_XTU
    {
        /// <summary>
        /// Taken from the library's shared instance when the object is built. It is used only by
        /// CheckPlatformCompatibilityIssues and is not touched by init.
        /// </summary>
        IServiceInfoLibrary serviceInfoLibrary = ServiceInfoLibrary.Instance;

        /// <summary>
        /// XTU 資訊
        /// </summary>
        public List<ClientTuningControl> TuningControls { get; set; }
        public List<ClientSystemInfoItem> NewServiceInfo { get; set; }

        /// <summary>
        /// Filled by init from ServiceInfo.GetServiceInfoList. Loaded_Static_Data_From_XTU takes
        /// the CPU name from entry 0, so a null or empty list makes init throw at that step.
        /// </summary>
        public List<CPUOC_Background.Model.ServiceInfoData> ServiceInfo { get; set; }
        /// <summary>
        /// Filled by init. It is searched for id 0x0f as a fallback source of the reference value
        /// and for id 0x11 to get the memory speed maximum.
        /// </summary>
        public List<ClientMonitor> MonitorControls { get; set; }

        /// <summary>
        /// list VRAM 電壓
        /// </summary>
        private List<ushort> VRAM_Voltage_List = new List<ushort>();
        /// <summary>
        /// CPU Active Core Ratio List
        /// </summary>
        private List<decimal> CPUCoreDataList = new List<decimal>();
        /// <summary>
        /// PL1, PL2 List
        /// </summary>
        private List<decimal> PL1PL2DataList = new List<decimal>();
        /// <summary>
        /// PLTime List
        /// </summary>
        private List<decimal> PLTimeDataList = new List<decimal>();
        /// <summary>
        /// VR, -50 ~ 255
        /// </summary>
        private List<decimal> VRDataList = new List<decimal>();
        /// <summary>
        /// Offset voltage, -200 ~ 100
        /// </summary>
        private List<decimal> VoltageOffsetDataList = new List<decimal>();
        /// <summary>
        /// 核顯偏壓,-200 ~ 100
        /// offset x10
        /// </summary>
        private List<decimal> GraphicsVoltageOffsetDataList = new List<decimal>();
        /// <summary>
        /// Override voltage, 0.5 ~2.0
        /// </summary>
        private List<string> OverrideVoltageDataList = new List<string>();

        public ServiceInfo serviceInfo;
        public TuningInfo tuningInfo;
        /// <summary>
        /// Set by init to TuningLibrary.Instance; a null result is only logged and init carries on.
        /// </summary>
        public ITuningLibrary SetTuning;
        /// <summary>
        /// Created by init and kept so Loaded_Static_Data_From_XTU can call GetMonitorValue(0x0f)
        /// after the list of available monitors has been read.
        /// </summary>
        private MonitorInfo monitor;
        /// <summary>
        /// Filled by GetMemoryInfo: Capacity is the summed module size in MB and Speed is the
        /// highest module speed. Loaded_Static_Data_From_XTU and Get_First_INFO both use Speed when
        /// monitor 0x11 is absent.
        /// </summary>
        GarneliaMemory MyGarneliaMemory;
        

        /// <summary>
        /// Both counters are built by init, through InitialiseCPUCounter and InitializeRAMCounter,
        /// before any SDK call and opened read-only.
        /// </summary>
        private PerformanceCounter cpuCounter;
        private PerformanceCounter ramCounter;

        /// <summary>
        /// Of its fields, the methods here set only size, in GetMemoryInfo, and speed_max, in
        /// Get_First_INFO.
        /// </summary>
        public MemoryData myMemoryData;
        /// <summary>
        /// 狀態檔用的資料
        /// </summary>
        public CPUData myCPUData;
        /// <summary>
        /// Active value of tuning control 0x1D, set by Read_Default_Value_FromXTU.
        /// Loaded_Static_Data_From_XTU multiplies it by the reference to get Turbo_max. It stays 0
        /// when that control is absent, which makes Turbo_max 0.
        /// </summary>
        decimal Core1CurrentRatio;

        /// <summary>
        /// Holds raw defaults from two sources. Fields ending in _From_WMI18 come from decoding the
        /// DCHU buffer in Read_package_WMI18; fields ending in _From_XTU come from tuning controls
        /// in Read_Default_Value_FromXTU. The merge treats a WMI18 value of 0 as absent.
        /// </summary>
        private OCInfo ocInfo;
        /// <summary>
        /// Clock and memory limits derived once by Loaded_Static_Data_From_XTU and handed out as a
        /// copy by Organize_Static_Data.
        /// </summary>
        Static_Data m_static_Data;

        /// <summary>
        /// Merged defaults written by the parameterless Organize_Default_Info at the end of init.
        /// AddCurrentRatio reads its CoreRatioInfos to find default ratios.
        /// </summary>
        private DefaultInfo defaultInfo;
        /// <summary>
        /// Only its CoreRatioInfos list is used here: AddCurrentRatio appends to it and
        /// SetCurrentRatio rewrites entries by id.
        /// </summary>
        private CurrentInfo currentInfo;

        /// <summary>
        /// Module summary from the Win32_PhysicalMemory query; Manufacturer keeps the value of the
        /// last module counted.
        /// </summary>
        public struct GarneliaMemory
        {
            public ulong Capacity;
            public string Manufacturer;
            /// <summary>
            /// clock speed ( MHz )
            /// </summary>
            public int Speed;
        }
        /// <summary>
        /// Status-file data. The methods here write only Turbo_min and Turbo_max, both in
        /// Get_First_INFO, as products of control 0x01's active value with other control values.
        /// </summary>
        public struct CPUData
        {
            public int PL1_Default;
            public int PL2_Default;
            public int default_voltage_offset;
            public UInt32 PLTime_Default;
            public UInt32 VR_Default;
            public bool Default_VRAuto;

            public string CPU_NAME;
            public string Current_voltage ;
            public int Current_freq_speed ;
            public int Current_Temp;
            public int Current_usage ;
            public int Turbo_min;
            public int Turbo_max;
            public int Current_PL1;
            public int Current_PL2;
            public float Current_PLTime;
            public int Current_Ratio1;
            public int Current_Ratio2;
            public int Current_Ratio3;
            public int Current_Ratio4;
            public int Current_Ratio5;
            public int Current_Ratio6;
            public int Current_Ratio7;
            public int Current_Ratio8;
            public int Current_Ratio9;
            public int Current_Ratio10;
            public int Current_CacheRatio;
            public int Current_Voltage_mode;
            public int default_Voltage_override;
            public int Current_Voltage_override ;
            public int Current_Voltage_Offset ;
            public bool Current_VRAuto;
            public int Current_VR;
            public int default_voltage_GT_offset;
            public int Current_voltage_GT_offset;
            public UInt32 default_Ratio1;
            public UInt32 default_Ratio2;
            public UInt32 default_Ratio3;
            public UInt32 default_Ratio4;
            public UInt32 default_Ratio5;
            public UInt32 default_Ratio6;
            public UInt32 default_Ratio7;
            public UInt32 default_Ratio8;
            public UInt32 default_Ratio9;
            public UInt32 default_Ratio10;
        }
        public struct MemoryData
        {
            public UInt16 version ;
            public UInt16 Voltage_Uint ;
            public UInt16 Memory_Current_Voltage ;
            public UInt16 Memory_Default_Voltage ;
            public List<UInt16> Memory_Voltage_Support_Value ;
            public XMP[] Memory_XMP_Profile ;
            public string size ;
            public int speed_max ;
            /// <summary>
            /// 目前記憶體速度
            /// </summary>
            public int current_freq_speed ;
            /// <summary>
            /// 使用量
            /// </summary>
            public int Current_usage ;
        }

        /// <summary>
        /// Turbo_min, Turbo_max and Reference come from tuning controls, monitors or PowerShell as
        /// chosen in Loaded_Static_Data_From_XTU. Memory_Speed_Max falls back to the highest module
        /// speed.
        /// </summary>
        public struct Static_Data
        {
            public string CPU_NAME ;
            public int Turbo_min ;
            public int Turbo_max ;
            /// <summary>
            /// 記憶體最大速度
            /// </summary>
            public int Memory_Speed_Max ;
            /// <summary>
            /// Multiplier applied to control 0x00's value and to the Core 1 ratio when Turbo_min
            /// and Turbo_max are computed.
            /// </summary>
            public decimal Reference ;
        }

        /// <summary>
        /// One memory timing profile decoded from the DCHU buffer. Each field comes from two
        /// little-endian bytes, held widened to UInt32; tVoltage is set to 1200 when its bytes are
        /// zero.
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
        }

        public struct OCInfo
        {
            public UInt16 Memory_Version_From_WMI18 ;
            public UInt16 Memory_Voltage_Uint_From_WMI18 ;
            /// <summary>
            /// 目前記憶體電壓
            /// </summary>
            public UInt16 Memory_Current_Voltage_From_WMI18 ;
            /// <summary>
            /// 記憶體原生電壓
            /// </summary>
            public UInt16 Memory_Default_Voltage_From_WMI18 ;
            /// <summary>
            /// Holds only the nonzero 16-bit values read from buffer bytes 22 to 45, so it has
            /// between 0 and 12 entries.
            /// </summary>
            public List<UInt16> Memory_Voltage_Support_Value_From_WMI18 ;
            /// <summary>
            /// Always four profiles, taken from buffer offsets 48, 80, 112 and 144.
            /// </summary>
            public XMP[] Memory_XMP_Profile_From_WMI18 ;

            /// <summary>
            /// 預設的封裝功耗(PL1)
            /// </summary>
            public int PL1_Default_From_WMI18 ;
            /// <summary>
            /// 預設的封裝功耗(PL2)
            /// </summary>
            public int PL2_Default_From_WMI18 ;
            /// <summary>
            /// 預設的偏壓值
            /// </summary>
            public int CPU_default_voltage_offset_From_WMI18 ;
            /// <summary>
            /// 預設核顯的偏壓值
            /// </summary>
            public int CPU_default_voltage_GT_offset_From_WMI18 ;
            /// <summary>
            /// 預設的Power Limit Time
            /// </summary>
            public UInt32 PLTime_Default_From_WMI18 ;
            /// <summary>
            /// 預設的VR(AC Load-Line)
            /// </summary>
            public UInt32 VR_Default_From_WMI18 ;
            /// <summary>
            /// 預設值是Auto?
            /// </summary>
            public bool Default_VRAuto_From_WMI18 ;
            public UInt32 default_Ratio1_From_WMI18;
            public UInt32 default_Ratio2_From_WMI18;
            public UInt32 default_Ratio3_From_WMI18;
            public UInt32 default_Ratio4_From_WMI18;
            public UInt32 default_Ratio5_From_WMI18;
            public UInt32 default_Ratio6_From_WMI18;
            public UInt32 default_Ratio7_From_WMI18;
            public UInt32 default_Ratio8_From_WMI18;
            public UInt32 default_Ratio9_From_WMI18;
            public UInt32 default_Ratio10_From_WMI18;
            /// <summary>
            /// XTU讀出的最低值
            /// </summary>
            public int PL1_Min_From_XTU ;
            /// <summary>
            /// XTU讀出的預設值
            /// </summary>
            public int PL1_Default_From_XTU ;
            /// <summary>
            /// Holds control 0x42's default after an int cast, so it is always a whole number.
            /// </summary>
            public float PLTime_Default_From_XTU ;
            public int PL2_Default_From_XTU ;
            public bool CPU_VR_Auto_Default_From_XTU ;
            public int CPU_VR_Default_From_XTU ;
            public int Voltage_Mode_From_XTU ;
            public float Voltage_Override_Default_From_XTU ;
            /// <summary>
            /// Created empty by init and filled by Read_Default_Value_FromXTU in control order, for
            /// present controls only. An entry's position therefore does not identify the core;
            /// look entries up by id.
            /// </summary>
            public List<CoreRatioInfo> CoreRatioInfos_From_XTU ;
        }

        public struct CurrentInfo
        {
            public int PL1 ;
            public float PLTime ;
            public int PL2 ;
            public bool CPU_VR_Auto ;
            public int CPU_VR ;
            public int Voltage_Mode ;
            public int Voltage_Offset ;
            public float Voltage_Override ;
            public int Voltage_GT ;
            public List<CoreRatioInfo> CoreRatioInfos ;
        }

        /// <summary>
        /// Same layout as CurrentInfo; Organize_Default_Info assigns every field.
        /// </summary>
        public struct DefaultInfo
        {
            public int PL1 ;
            public float PLTime ;
            public int PL2 ;
            public bool CPU_VR_Auto ;
            public int CPU_VR ;
            public int Voltage_Mode ;
            public int Voltage_Offset ;
            public float Voltage_Override ;
            public int Voltage_GT ;
            public List<CoreRatioInfo> CoreRatioInfos ;
        }

        /// <summary>
        /// id is the tuning control id the ratio came from, for example 0x1D for Active Core Ratio
        /// 1 or 0x1194 for Efficient Core 1, and it is the key used by AddCurrentRatio and
        /// SetCurrentRatio. Because this is a struct, entries read from a list are copies, so a
        /// change must be written back.
        /// </summary>
        public struct CoreRatioInfo
        {
            public UInt32 id;
            public int Default_Ratio;
            public int Current_Ratio;
            public string Description;
        }

        //----- Initialise -----//
        public void init()
        {
            // The three ratio lists must exist before the reads below, because
            // Read_Default_Value_FromXTU and AddCurrentRatio call Add on them with no null checks.
            ocInfo.CoreRatioInfos_From_XTU = new List<CoreRatioInfo>();
            defaultInfo.CoreRatioInfos = new List<CoreRatioInfo>();
            currentInfo.CoreRatioInfos = new List<CoreRatioInfo>();

            InitialiseCPUCounter();
            InitializeRAMCounter();

            // Each null below is only logged and init goes on. A null TuningControls,
            // MonitorControls or ServiceInfo then throws NullReferenceException in the later read
            // steps.
            SetTuning = TuningLibrary.Instance;
            if (SetTuning == null)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, SetTuning == null");
            }

            serviceInfo = new ServiceInfo();
            if (serviceInfo == null)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, serviceInfo == null");
            }
            ServiceInfo = serviceInfo.GetServiceInfoList();
            if (ServiceInfo == null)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, ServiceInfo == null");
            }
            tuningInfo = new TuningInfo();
            if (tuningInfo == null)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, tuningInfo == null");
            }
            // TuningControls is the list that every later Find in this class searches.
            TuningControls = tuningInfo.GetAvailableControls();
            if (TuningControls == null)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, TuningControls == null");
            }
            monitor = new MonitorInfo();            
            MonitorControls = monitor.GetAvailableMonitors();
            if (MonitorControls == null)
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, MonitorControls == null");
            }

            // These five calls must run in this order. GetMemoryInfo sets the module speed
            // fallback. Read_package_WMI18 fills the WMI18 ratios that Read_Default_Value_FromXTU
            // uses to override control defaults, and that step sets Core1CurrentRatio.
            // Loaded_Static_Data_From_XTU needs Core1CurrentRatio, and Organize_Default_Info
            // merges everything. An exception from any of them ends init at that point.
            GetMemoryInfo();
            Read_package_WMI18();
            Read_Default_Value_FromXTU();
            Loaded_Static_Data_From_XTU();
            Organize_Default_Info();
        }

        /// <summary>
        /// Passes the list straight through from the shared service-info instance; it does not
        /// depend on init.
        /// </summary>
        public List<String> CheckPlatformCompatibilityIssues()
        {
            return serviceInfoLibrary.ListPlatformCompatibilityIssues();
        }

        //----- Initialise MGG -----//

        public void Organize_Static_Data(out Static_Data static_Data)
        {
            // Copies the five static fields into the caller's struct; every field must be assigned
            // because the parameter is out.
            static_Data.CPU_NAME = m_static_Data.CPU_NAME;
            static_Data.Turbo_max = m_static_Data.Turbo_max;
            static_Data.Turbo_min = m_static_Data.Turbo_min;
            static_Data.Memory_Speed_Max = m_static_Data.Memory_Speed_Max;
            static_Data.Reference = m_static_Data.Reference;
        }

        /// <summary>
        /// Applies the same merge as the parameterless overload below but writes only the caller's
        /// struct. The out parameter is named defaultInfo and hides the field, so the field stays
        /// unchanged. CoreRatioInfos in the result is the same list object as
        /// ocInfo.CoreRatioInfos_From_XTU, so adding to it changes both.
        /// </summary>
        public void Organize_Default_Info(out DefaultInfo defaultInfo)
        {
            // A nonzero buffer value wins and 0 falls back to the control value. For example, a
            // buffer PL1 of 0 with a control default of 45 gives PL1 = 45, while a buffer PL1 of
            // 65 gives 65 whatever the control says.
            if (ocInfo.PL1_Default_From_WMI18 != 0)
                defaultInfo.PL1 = ocInfo.PL1_Default_From_WMI18;
            else
                defaultInfo.PL1 = ocInfo.PL1_Default_From_XTU;

            if (ocInfo.PLTime_Default_From_WMI18 != 0)
                defaultInfo.PLTime = ocInfo.PLTime_Default_From_WMI18;
            else
                defaultInfo.PLTime = ocInfo.PLTime_Default_From_XTU;

            if (ocInfo.PL2_Default_From_WMI18 != 0)
                defaultInfo.PL2 = ocInfo.PL2_Default_From_WMI18;
            else
                defaultInfo.PL2 = ocInfo.PL2_Default_From_XTU;

            if (ocInfo.Default_VRAuto_From_WMI18)
                defaultInfo.CPU_VR_Auto = true;
            else
                defaultInfo.CPU_VR_Auto = ocInfo.CPU_VR_Auto_Default_From_XTU;

            // The UInt32 to int cast wraps in the default unchecked context. A buffer value of
            // 0xFFFFFFFF, which also sets Default_VRAuto_From_WMI18, therefore gives CPU_VR = -1
            // alongside CPU_VR_Auto = true.
            if (ocInfo.VR_Default_From_WMI18 != 0)
                defaultInfo.CPU_VR = (int)ocInfo.VR_Default_From_WMI18;
            else
                defaultInfo.CPU_VR = ocInfo.CPU_VR_Default_From_XTU;

            // The voltage mode default is fixed at 1 and is not read from either source.
            defaultInfo.Voltage_Mode = 1;
            if (ocInfo.CPU_default_voltage_offset_From_WMI18 != 0)
                defaultInfo.Voltage_Offset = ocInfo.CPU_default_voltage_offset_From_WMI18;
            else
                defaultInfo.Voltage_Offset = 0;
            // The override default comes only from the tuning control and the GT offset only from
            // the buffer, with no fallback between the two sources.
            defaultInfo.Voltage_Override = ocInfo.Voltage_Override_Default_From_XTU;
            defaultInfo.Voltage_GT = ocInfo.CPU_default_voltage_GT_offset_From_WMI18;
            defaultInfo.CoreRatioInfos = ocInfo.CoreRatioInfos_From_XTU;
        }

        /// <summary>
        /// Runs the merge described on the out overload and stores the result in the defaultInfo
        /// field, which AddCurrentRatio reads. init calls it last, after both sources are loaded.
        /// </summary>
        public void Organize_Default_Info()
        {
            if (ocInfo.PL1_Default_From_WMI18 != 0)
                defaultInfo.PL1 = ocInfo.PL1_Default_From_WMI18;
            else
                defaultInfo.PL1 = ocInfo.PL1_Default_From_XTU;

            if (ocInfo.PLTime_Default_From_WMI18 != 0)
                defaultInfo.PLTime = ocInfo.PLTime_Default_From_WMI18;
            else
                defaultInfo.PLTime = ocInfo.PLTime_Default_From_XTU;

            if (ocInfo.PL2_Default_From_WMI18 != 0)
                defaultInfo.PL2 = ocInfo.PL2_Default_From_WMI18;
            else
                defaultInfo.PL2 = ocInfo.PL2_Default_From_XTU;

            if (ocInfo.Default_VRAuto_From_WMI18)
                defaultInfo.CPU_VR_Auto = true;
            else
                defaultInfo.CPU_VR_Auto = ocInfo.CPU_VR_Auto_Default_From_XTU;

            if (ocInfo.VR_Default_From_WMI18 != 0)
                defaultInfo.CPU_VR = (int)ocInfo.VR_Default_From_WMI18;
            else
                defaultInfo.CPU_VR = ocInfo.CPU_VR_Default_From_XTU;

            defaultInfo.Voltage_Mode = 1;
            if (ocInfo.CPU_default_voltage_offset_From_WMI18 != 0)
                defaultInfo.Voltage_Offset = ocInfo.CPU_default_voltage_offset_From_WMI18;
            else
                defaultInfo.Voltage_Offset = 0;
            defaultInfo.Voltage_Override = ocInfo.Voltage_Override_Default_From_XTU;
            defaultInfo.Voltage_GT = ocInfo.CPU_default_voltage_GT_offset_From_WMI18;
            // Replaces the empty list that init created for defaultInfo with the shared control
            // list. Afterwards defaultInfo.CoreRatioInfos and ocInfo.CoreRatioInfos_From_XTU are
            // one object.
            defaultInfo.CoreRatioInfos = ocInfo.CoreRatioInfos_From_XTU;
        }

        //----- Method MGG -----//
        /// <summary>
        /// 目前沒有用到
        /// </summary>
        private void GetCurrentRatioFromInsydeBuffer()
        {
            // The ids here are decimal spellings of the control ids used elsewhere: 29 to 32 are
            // 0x1D to 0x20, 42 and 43 are 0x2A and 0x2B, 96 and 97 are 0x60 and 0x61, and 107 and
            // 108 are 0x6B and 0x6C. The hex ids 0x1194 to 0x119B are the efficient cores.
            int current_ratio = 0;
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(29);
            // Each AddCurrentRatio call appends only when defaultInfo has an entry with that id,
            // so absent cores add nothing. Running this method again appends a second set of
            // entries, because nothing is cleared first.
            AddCurrentRatio(29, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(30);
            AddCurrentRatio(30, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(31);
            AddCurrentRatio(31, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(32);
            AddCurrentRatio(32, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(42);
            AddCurrentRatio(42, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(43);
            AddCurrentRatio(43, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(96);
            AddCurrentRatio(96, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(97);
            AddCurrentRatio(97, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(107);
            AddCurrentRatio(107, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(108);
            AddCurrentRatio(108, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1194);
            AddCurrentRatio(0x1194, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1195);
            AddCurrentRatio(0x1195, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1196);
            AddCurrentRatio(0x1196, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1197);
            AddCurrentRatio(0x1197, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1198);
            AddCurrentRatio(0x1198, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x1199);
            AddCurrentRatio(0x1199, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119a);
            AddCurrentRatio(0x119a, current_ratio);
            current_ratio = DCHU.GetCPUCoreRatioCurrentValue(0x119b);
            AddCurrentRatio(0x119b, current_ratio);
        }

        /// <summary>
        /// 取得設定用的數值清單
        /// 1: PL1/PL2, 2: PLTime, 3: VR, 4: Offset voltage, 5: 核顯偏壓, 6: Active Core Ratio
        /// </summary>
        public void GetDataList(int dataType, out List<decimal> list)
        {
            // A fresh list is always returned. A dataType outside 1 to 6 matches no case and
            // yields an empty list.
            list = new List<decimal>();
            List<decimal> SupportedValues;

            switch (dataType)
            {
                // PL1/PL2 choices run from the PL1 minimum read from control 0x30 up to 330
                // inclusive. A minimum of 15 gives 316 values. If control 0x30 was absent, the
                // minimum stays 0 and the list starts at 0.
                case 1:
                    for (int i = ocInfo.PL1_Min_From_XTU; i <= 330; i++)
                    {
                        list.Add(Convert.ToDecimal(i));
                    }
                    break;
                case 2:
                    // Find returns null when control 0x42 is absent. The conditional turns that
                    // into a null SupportedValues, so one log branch covers both an absent control
                    // and a control with no values.
                    ClientTuningControl plTimeControl = TuningControls.Find(x => x.Id == 0x42);
                    SupportedValues = plTimeControl == null ? null : plTimeControl.SupportedValues;
                    if (SupportedValues == null)
                    {
                        DebugLog.WriteDbgLog2Inlog("CPUOC, GetDataList, x.Id == 66 == null");
                    }
                    else
                    {
                        for (int i = 0; i < SupportedValues.Count; i++)
                        {
                            // Entries whose text equals decimal.MaxValue are left out, so only the
                            // listed numeric choices are returned.
                            if (SupportedValues[i].ToString() != "79228162514264337593543950335")
                                list.Add(SupportedValues[i]);
                        }
                    }
                    break;
                case 3:
                    // VR choices are every integer from -50 to 255, which is 306 values.
                    for (int i = -50; i <= 255; i++)
                    {
                        list.Add(Convert.ToDecimal(i));
                    }
                    break;
                case 4:
                    // Offset choices step by 10 from -200 to 100, giving 31 values: -200, -190, up
                    // to 100.
                    for (int i = -200; i <= 100; i += 10)
                    {
                        list.Add(Convert.ToDecimal(i));
                    }
                    break;
                case 5:
                    // The graphics offset list is built by the same rule as type 4, so types 4 and
                    // 5 return equal lists.
                    for (int i = -200; i <= 100; i += 10)
                    {
                        list.Add(Convert.ToDecimal(i));
                    }
                    break;
                case 6:
                    // Ratio choices come from control 0x1D when present, otherwise from control
                    // 0x74. With neither control, the list stays empty and the miss is logged.
                    if (TuningControls.Find(x => x.Id == 0x1D) != null)
                    {
                        SupportedValues = TuningControls.Find(x => x.Id == 0x1D).SupportedValues;
                        foreach (decimal ratio in SupportedValues)
                        {
                            list.Add(ratio);
                        }
                    }
                    else if (TuningControls.Find(x => x.Id == 0x74) != null)
                    {
                        SupportedValues = TuningControls.Find(x => x.Id == 0x74).SupportedValues;
                        foreach (decimal ratio in SupportedValues)
                        {
                            list.Add(ratio);
                        }
                    }
                    else
                    {
                        DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 29 and 0x74 == null");
                    }
                    break;
            }
        }

        /// <summary>
        /// Override voltage 清單, 0.5 ~ 2.0
        /// </summary>
        public void GetDataList(out List<string> list)
        {
            // Steps a whole-number float from 5 to 20 and divides each by 10, giving 16 strings
            // for 0.5 through 2.0. Stepping by whole numbers avoids the drift that repeatedly
            // adding 0.1 would cause. The last string is 2, not 2.0, because Convert.ToString
            // drops trailing zeros, and the decimal separator follows the current culture.
            list = new List<string>();
            float max = 2.0f;
            float min = 0.5f;
            for (float i = min * 10; i <= max * 10; i++)
            {
                list.Add(Convert.ToString(i / 10));
            }
        }

        /// <summary>
        /// Fills the private choice lists by the same rules GetDataList uses for each type, plus
        /// the override-voltage strings. The lists are only appended to, so each call adds another
        /// full copy of every range.
        /// </summary>
        private void SetDataList()
        {
            List<decimal> SupportedValues = new List<decimal>();

            for (int i = ocInfo.PL1_Min_From_XTU; i <= 330; i++)
            {
                PL1PL2DataList.Add(Convert.ToDecimal(i));
            }

            if (TuningControls.Find(x => x.Id == 0x42) != null)
            {
                SupportedValues = TuningControls.Find(x => x.Id == 0x42).SupportedValues;
                for (int i = 0; i < SupportedValues.Count; i++)
                {
                    if (SupportedValues[i].ToString() != "79228162514264337593543950335")
                        PLTimeDataList.Add(SupportedValues[i]);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, SetDataList, x.Id == 66 == null");
            }

            for (int i = -50; i <= 255; i++)
            {
                VRDataList.Add(Convert.ToDecimal(i));
            }

            for (int i = -200; i <= 100; i += 10)
            {
                VoltageOffsetDataList.Add(Convert.ToDecimal(i));
            }

            for (int i = -200; i <= 100; i += 10)
            {
                GraphicsVoltageOffsetDataList.Add(Convert.ToDecimal(i));
            }

            float max = 2.0f;
            float min = 0.5f;
            for (float i = min * 10; i <= max * 10; i++)
            {
                OverrideVoltageDataList.Add(Convert.ToString(i / 10));
            }

            if (TuningControls.Find(x => x.Id == 0x1D) != null)
            {
                SupportedValues = TuningControls.Find(x => x.Id == 0x1D).SupportedValues;
                foreach (decimal ratio in SupportedValues)
                {
                    CPUCoreDataList.Add(ratio);
                }
            }
            else if (TuningControls.Find(x => x.Id == 0x74) != null)
            {
                SupportedValues = TuningControls.Find(x => x.Id == 0x74).SupportedValues;
                foreach (decimal ratio in SupportedValues)
                {
                    CPUCoreDataList.Add(ratio);
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 29 and 0x74 == null");
            }
        }

        /// <summary>
        /// 讀取 XTU 基礎資料
        /// static data 放在 m_static_Data
        /// </summary>
        private void Loaded_Static_Data_From_XTU()
        {
            // Must run after Read_Default_Value_FromXTU, because Turbo_max uses the
            // Core1CurrentRatio set there, and after GetMemoryInfo, whose speed is the memory
            // fallback. Log text is collected in dbugInfo and written once at the end.
            string dbugInfo = "";
            decimal reference = 0, CPU_TDP = 0;
            //--- core
            m_static_Data.CPU_NAME = ServiceInfo[0].Data;
            
            // CPU_TDP is the active value of control 0x00. Without that control it becomes the
            // processor's MaxClockSpeed from PowerShell, which is scaled differently below.
            if (TuningControls.Find(x => x.Id == 0x00) != null)
            {
                CPU_TDP = TuningControls.Find(x => x.Id == 0x00).ActiveValue;
                dbugInfo += "CPUOC, Loaded_xtu, non_turbo=" + CPU_TDP.ToString() + "\r\n";
            }
            else
            {
                CPU_TDP = GetCPU_Max_NonTurbo(); //Get non_turbo from Powershell
                dbugInfo += "CPUOC, Loaded_xtu, x.Id == 0 == null, Get non_turbo From PowerShell, non_turbo=" + CPU_TDP.ToString() + "\r\n";
            }

            // The reference comes from control 0x01, otherwise from monitor 0x0f's current
            // reading; with neither it stays 0.
            if (TuningControls.Find(x => x.Id == 0x01) != null)
            {
                reference = TuningControls.Find(x => x.Id == 0x01).ActiveValue;
                m_static_Data.Reference = reference;
                dbugInfo += "CPUOC, Loaded_xtu, reference=" + reference.ToString() + "\r\n";
            }
            else if (MonitorControls.Find(x => x.Id == 0x0f) != null)
            {
                // The monitor reading is converted with Convert.ToDecimal before it is stored as
                // the reference.
                reference = Convert.ToDecimal(monitor.GetMonitorValue(0x0f));
                m_static_Data.Reference = reference;
                dbugInfo += "CPUOC, Loaded_xtu, reference=" + reference.ToString() + "\r\n";
            }
            else
            {
                dbugInfo += "CPUOC, Loaded_xtu, x.Id == 1 && x.Id == 15 == null \r\n";
            }
            // A zero reference is stored as 100, and the local reference is fixed the same way, so
            // Turbo_min and Turbo_max both use it.
            if (m_static_Data.Reference == 0)
                m_static_Data.Reference = 100;
            if (reference == 0)
                reference = 100;

            // With control 0x00, the minimum is the reference times its value, rounded: 100 × 36 =
            // 3600. Without it, the PowerShell clock is floored to a multiple of 100 by integer
            // division and the reference is not applied: 3696 / 100 × 100 = 3600.
            if (TuningControls.Find(x => x.Id == 0x00) != null)
            {
                m_static_Data.Turbo_min = (int)Math.Round(reference * CPU_TDP, 0);
            }
            else
            {
                m_static_Data.Turbo_min = ((int)CPU_TDP/100)*100;
            }
            dbugInfo += "CPUOC, Loaded_xtu, ocInfo.Turbo_min=" + m_static_Data.Turbo_min.ToString() + "\r\n";

            // Turbo_max is the reference times the Core 1 active ratio, for example 100 × 49 =
            // 4900. Math.Round on a decimal sends midpoints to even, so 4924.5 becomes 4924. If
            // control 0x1D was absent, Core1CurrentRatio is 0 and so is Turbo_max.
            m_static_Data.Turbo_max = (int)Math.Round(reference * Core1CurrentRatio);
            dbugInfo += "CPUOC, Loaded_xtu, ocInfo.Turbo_max=" + m_static_Data.Turbo_max.ToString() + "\r\n";

            // The memory maximum is monitor 0x11's Maximum cast to int. Otherwise it is the
            // highest module speed from GetMemoryInfo, which is 0 if that query failed.
            if (MonitorControls.Find(x => x.Id == 0x11) != null)
            {
                var ram_speed_max = MonitorControls.Find(x => x.Id == 0x11).Maximum;
                m_static_Data.Memory_Speed_Max = (int)ram_speed_max;
            }
            else
            {
                m_static_Data.Memory_Speed_Max = MyGarneliaMemory.Speed;
            }
            dbugInfo += "CPUOC, Loaded_xtu, ocInfo.speed_max=" + m_static_Data.Memory_Speed_Max.ToString() + "\r\n";

            DebugLog.WriteDbgLog2Outlog(dbugInfo);
        }

        /// <summary>
        /// 讀取 XTU 基礎資料
        /// default value, current value 放在 ocInfo
        /// </summary>
        private void Read_Default_Value_FromXTU()
        {

            // Collects each control's default and range into ocInfo and builds the core ratio
            // list. Each block runs only when its control id exists and otherwise logs the absent
            // id, so any subset of controls is tolerated.
            decimal value, Default;
            List<decimal> SupportedValues = new List<decimal>();

            #region "get default and range value"

            /// table 28 ( PL1 )
            if (TuningControls.Find(x => x.Id == 0x30) != null)
            {
                // Entries whose text equals decimal.MaxValue are removed, and the first remaining
                // supported value becomes the PL1 minimum. If nothing remains, indexing [0] throws
                // ArgumentOutOfRangeException and init stops.
                SupportedValues = TuningControls.Find(x => x.Id == 0x30).SupportedValues;
                Default = TuningControls.Find(x => x.Id == 0x30).DefaultValue;
                for (int i = 0; i < SupportedValues.Count; i++)
                {
                    if (SupportedValues[i].ToString().Equals("79228162514264337593543950335"))
                    {
                        SupportedValues.RemoveAt(i);
                    }
                }
                ocInfo.PL1_Min_From_XTU = (int)SupportedValues[0];
                ocInfo.PL1_Default_From_XTU = (int)Default;
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 48 == null");
            }

            ///table 28 (PLTime)
            if (TuningControls.Find(x => x.Id == 0x42) != null)
            {
                Default = TuningControls.Find(x => x.Id == 0x42).DefaultValue;
                // The PL time default passes through an int cast before it is stored in a float,
                // so its fraction is dropped: 28.5 is kept as 28.
                ocInfo.PLTime_Default_From_XTU = (int)Default;
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 66 == null");
            }

            /// Table 28 (PL2)
            if (TuningControls.Find(x => x.Id == 0x31) != null)
            {
                // PL2's default is read from control 0x2F, but only when control 0x31 is also
                // present. If either is absent, PL2_Default_From_XTU stays 0 and the absent id is
                // logged.
                if (TuningControls.Find(x => x.Id == 0x2F) != null)
                {
                    Default = TuningControls.Find(x => x.Id == 0x2F).DefaultValue;
                    ocInfo.PL2_Default_From_XTU = (int)Default;
                }
                else
                {
                    DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 47 == null");
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 49 == null");
            }

            /// table 28 (VR)
            if (TuningControls.Find(x => x.Id == 0x66) != null)
            {
                SupportedValues = TuningControls.Find(x => x.Id == 0x66).SupportedValues;
                Default = TuningControls.Find(x => x.Id == 0x66).DefaultValue;
                bool VRAutoDefault = false;
                for (int i = 0; i < SupportedValues.Count; i++)
                {
                    // Any supported value equal to decimal.MaxValue's text marks VR auto as the
                    // default; the numeric default is stored separately either way.
                    if (SupportedValues[i].ToString().Equals("79228162514264337593543950335"))
                        VRAutoDefault = true;
                }
                ocInfo.CPU_VR_Auto_Default_From_XTU = VRAutoDefault;
                ocInfo.CPU_VR_Default_From_XTU = (int)Default;
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 102 == null");
            }

            /// table 15
            if (TuningControls.Find(x => x.Id == 0x02) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x02).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x02).DefaultValue;

                // The mode is always set to 1. The override default takes the active value.
                ocInfo.Voltage_Mode_From_XTU = 1;
                if (value == 0)
                {
                    ocInfo.Voltage_Override_Default_From_XTU = 0;
                }
                else
                {
                    ocInfo.Voltage_Override_Default_From_XTU = (float)value;
                }
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x02 == null");
            }

            //table 15/80 = Core1 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1D) != null)
            {
                // Each core block builds a CoreRatioInfo keyed by its control id from the default
                // and active values. The (int) casts truncate decimals and throw OverflowException
                // for values beyond the int range.
                value = TuningControls.Find(x => x.Id == 0x1D).ActiveValue;
                SupportedValues = TuningControls.Find(x => x.Id == 0x1D).SupportedValues;
                Default = TuningControls.Find(x => x.Id == 0x1D).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1d;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 1";
                // A nonzero ratio byte from the buffer replaces the control default: a control
                // default of 46 with a buffer byte of 48 gives Default_Ratio 48, while a zero byte
                // keeps 46. Current_Ratio is always the control's active value.
                if (ocInfo.default_Ratio1_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio1_From_WMI18);
                }
                // Only Core 1's active ratio is kept aside, for Turbo_max in
                // Loaded_Static_Data_From_XTU.
                Core1CurrentRatio = value;
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 29 == null");
            }

            //table 15/80 = Core2 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1E) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1E).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1E).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1e;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 2";
                if (ocInfo.default_Ratio2_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio2_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 30 == null");
            }

            //table 15/80 = Core3 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1F) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1F).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1F).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1f;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 3";
                if (ocInfo.default_Ratio3_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio3_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 31 == null");
            }

            //table 15/80 = Core4 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x20) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x20).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x20).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x20;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 4";
                if (ocInfo.default_Ratio4_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio4_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 32 == null");
            }

            //table 15/80 = Core5 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x2A) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x2A).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x2A).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x2A;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 5";
                if (ocInfo.default_Ratio5_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio5_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x2A == null");
            }

            //table 15/80 = Core6 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x2B) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x2B).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x2B).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x2b;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 6";
                if (ocInfo.default_Ratio6_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio6_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x2B == null");
            }

            //table 15/80 = Core7 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x60) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x60).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x60).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x60;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 7";
                if (ocInfo.default_Ratio7_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio7_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x60 == null");
            }

            //table 15/80 = Core8 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x61) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x61).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x61).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x61;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 8";
                if (ocInfo.default_Ratio8_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio8_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x61 == null");
            }

            //table 15/80 = Core9 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x6B) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x6B).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x6B).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x6B;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 9";
                if (ocInfo.default_Ratio9_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio9_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x6b == null");
            }

            //table 15/80 = Core10 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x6C) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x6C).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x6C).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x6C;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Active Core Ratio 10";
                if (ocInfo.default_Ratio10_From_WMI18 != 0)
                {
                    info.Default_Ratio = (int)(ocInfo.default_Ratio10_From_WMI18);
                }
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x6c == null");
            }

            //table 15/80 = efficient core 1 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1194) != null)
            {
                // Efficient-core entries take their default directly from the control; no buffer
                // byte overrides them.
                value = TuningControls.Find(x => x.Id == 0x1194).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1194).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1194;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 1";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x1194 == null");
            }

            //table 15/80 = efficient core 2 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1195) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1195).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1195).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1195;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 2";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x1195 == null");
            }

            //table 15/80 = efficient core 3 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1196) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1196).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1196).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1196;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 3";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x1196 == null");
            }

            //table 15/80 = efficient core 4 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1197) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1197).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1197).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1197;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 4";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x1197 == null");
            }

            //table 15/80 = efficient core 5 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1198) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1198).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1198).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1198;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 5";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x1198 == null");
            }

            //table 15/80 = efficient core 6 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x1199) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x1199).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x1199).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x1199;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 6";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x1199 == null");
            }

            //table 15/80 = efficient core 7 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x119a) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x119a).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x119a).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x119a;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 7";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x119a == null");
            }

            //table 15/80 = efficient core 8 ratio(default)
            if (TuningControls.Find(x => x.Id == 0x119b) != null)
            {
                value = TuningControls.Find(x => x.Id == 0x119b).ActiveValue;
                Default = TuningControls.Find(x => x.Id == 0x119b).DefaultValue;
                CoreRatioInfo info = new CoreRatioInfo();
                info.id = 0x119b;
                info.Default_Ratio = (int)Default;
                info.Current_Ratio = (int)value;
                info.Description = "Efficient Core 8";
                ocInfo.CoreRatioInfos_From_XTU.Add(info);
            }
            else
            {
                DebugLog.WriteDbgLog2Inlog("CPUOC, LoadTuningControl, x.Id == 0x119b == null");
            }

            // Writes one line per collected ratio entry, so the count shows how many of the
            // eighteen core control ids were present.
            string tempLog = "ocInfo,\r\n";
            for (int i = 0; i < ocInfo.CoreRatioInfos_From_XTU.Count; i++)
            {
                tempLog = tempLog + ocInfo.CoreRatioInfos_From_XTU[i].Description + ", id=" + ocInfo.CoreRatioInfos_From_XTU[i].id.ToString() + ", default= " + ocInfo.CoreRatioInfos_From_XTU[i].Default_Ratio.ToString() + ", current= " + ocInfo.CoreRatioInfos_From_XTU[i].Current_Ratio.ToString() + "\r\n";
            }
            DebugLog.WriteDbgLog2Outlog(tempLog);
            #endregion
        }

        public int IsSaved()
        {
            // The value is read into the first of four zeroed bytes and then interpreted as a
            // 32-bit integer. On a little-endian machine, bytes {1, 0, 0, 0} give 1; any byte left
            // unwritten stays 0.
            byte[] info = new byte[4];
            DCHU.ReadAppSettings(0x06, 0x20, 1, ref info[0]);
            int isSaved = BitConverter.ToInt32(info, 0);
            DebugLog.WriteDbgLog2Outlog("IsSaved= " + isSaved.ToString());
            return isSaved;
        }


        /// <summary>
        /// CPU 最大非 Turbo 時脈 (MaxClockSpeed)
        /// </summary>
        /// <returns></returns>
        private int GetCPU_Max_NonTurbo()
        {
            int CPU_NonTurbo = 0;

            // Runs the CIM_Processor query in an in-process PowerShell. When several processor
            // objects come back, the last one's MaxClockSpeed wins; no result leaves 0; a
            // non-numeric result makes Convert.ToInt32 throw FormatException.
            using (PowerShell ps = PowerShell.Create())
            {
                ps.AddScript("(Get-CimInstance CIM_Processor).MaxClockSpeed");
                foreach (PSObject X in ps.Invoke())
                {
                    CPU_NonTurbo =Convert.ToInt32(X.ToString());
                }
            }

            return CPU_NonTurbo;
        }

        /// <summary>
        /// 讀取 WMI 預設值
        /// </summary>
        private void Read_package_WMI18()
        {
            string dbugInfo = "";
            UInt32 v32bg = 0;
            int tmpvalue32 = 0;

            try
            {
                byte[] Buffer = new byte[256];
                DCHU.GetDCHU_Data_Buffer(0x46, ref Buffer[0]);

                byte[] test = new byte[256];
                DCHU.GetDCHU_Data_Buffer(0x60, ref test[0]);
                tmpvalue32 = test[0] & 4;

                byte[] info = new byte[256];
                // Fields below are decoded from info as little-endian values at fixed byte
                // offsets, low byte first. For example, bytes 0x2C and 0x01 at offsets 0 and 1
                // give 0x012C = 300.
                DCHU.GetDCHU_Data_Buffer(0x12, ref info[0]);
                ocInfo.Memory_Version_From_WMI18 = (UInt16)(((UInt16)info[1] << 8) + (UInt16)info[0]);

                //PL1
                v32bg = ((UInt32)info[11] << 24) + ((UInt32)info[10] << 16) + ((UInt32)info[9] << 8) + (UInt32)info[8];
                // Raw PL1 from bytes 8 to 11 is scaled by magnitude: above 1,000,000 it is divided
                // by 1,000,000, above 1,000 by 1,000, and otherwise kept as is. 65,000,000 and
                // 65,000 both give 65. The integer division drops remainders, so 65,999 gives 65.
                if (v32bg > 1000000)
                {
                    ocInfo.PL1_Default_From_WMI18 = Convert.ToInt32(v32bg / 1000000);
                }
                else if (v32bg > 1000)
                {
                    ocInfo.PL1_Default_From_WMI18 = Convert.ToInt32(v32bg / 1000);
                }
                else
                {
                    ocInfo.PL1_Default_From_WMI18 = Convert.ToInt32(v32bg);
                }
                dbugInfo = dbugInfo + "CPUOC, Read_package_WMI18, PL1 temp=" + v32bg.ToString() + ", ocInfo.PL1_Default_From_WMI18=" + ocInfo.PL1_Default_From_WMI18.ToString() + "\r\n";

                //PL2
                v32bg = ((UInt32)info[15] << 24) + ((UInt32)info[14] << 16) + ((UInt32)info[13] << 8) + (UInt32)info[12];
                // PL2 uses bytes 12 to 15 with the same scaling as PL1.
                if (v32bg > 1000000)
                {
                    ocInfo.PL2_Default_From_WMI18 = Convert.ToInt32(v32bg / 1000000);
                }
                else if (v32bg > 1000)
                {
                    ocInfo.PL2_Default_From_WMI18 = Convert.ToInt32(v32bg / 1000);
                }
                else
                {
                    ocInfo.PL2_Default_From_WMI18 = Convert.ToInt32(v32bg);
                }
                dbugInfo = dbugInfo + "CPUOC, Read_package_WMI18, PL2 temp=" + v32bg.ToString() + ", ocInfo.PL2_Default_From_WMI18=" + ocInfo.PL2_Default_From_WMI18.ToString() + "\r\n";



                // Three 16-bit memory voltage fields sit at bytes 16–17, 18–19 and 20–21.
                ocInfo.Memory_Voltage_Uint_From_WMI18 = (UInt16)(((UInt16)info[17] << 8) + (UInt16)info[16]);
                ocInfo.Memory_Current_Voltage_From_WMI18 = (UInt16)(((UInt16)info[19] << 8) + (UInt16)info[18]);
                ocInfo.Memory_Default_Voltage_From_WMI18 = (UInt16)(((UInt16)info[21] << 8) + (UInt16)info[20]);

                ocInfo.Memory_Voltage_Support_Value_From_WMI18 = new List<UInt16>();
                // Twelve 16-bit words at bytes 22 to 45 are scanned, and only nonzero ones are
                // added, so unused slots leave no entries.
                for (int i = 22; i < 46; i += 2)
                {
                    UInt16 temp = (UInt16)(((UInt16)info[i + 1] << 8) + (UInt16)info[i]);
                    if (temp != 0)
                    {
                        ocInfo.Memory_Voltage_Support_Value_From_WMI18.Add(temp);
                    }
                }

                // Sized to exactly four entries, indexed 0 to 3 to match the offset table.
                ocInfo.Memory_XMP_Profile_From_WMI18 = new XMP[4];
                //XMP profile
                int[] index = { 48, 80, 112, 144 };

                // The four profiles start 32 bytes apart. Each reads twelve 16-bit fields, which
                // is 24 bytes from its start offset.
                for (int i = 0; i < 4; i++)
                {
                    int temp = index[i];

                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tCL = (UInt16)(((UInt16)info[temp + 1] << 8) + (UInt16)info[temp + 0]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tRCD_tRP = (UInt16)(((UInt16)info[temp + 3] << 8) + (UInt16)info[temp + 2]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tRAS = (UInt16)(((UInt16)info[temp + 5] << 8) + (UInt16)info[temp + 4]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tCWL = (UInt16)(((UInt16)info[temp + 7] << 8) + (UInt16)info[temp + 6]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tFAW = (UInt16)(((UInt16)info[temp + 9] << 8) + (UInt16)info[temp + 8]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tREFI = (UInt16)(((UInt16)info[temp + 11] << 8) + (UInt16)info[temp + 10]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tRFC = (UInt16)(((UInt16)info[temp + 13] << 8) + (UInt16)info[temp + 12]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tRRD = (UInt16)(((UInt16)info[temp + 15] << 8) + (UInt16)info[temp + 14]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tRTP = (UInt16)(((UInt16)info[temp + 17] << 8) + (UInt16)info[temp + 16]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tWR = (UInt16)(((UInt16)info[temp + 19] << 8) + (UInt16)info[temp + 18]);
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tWTR = (UInt16)(((UInt16)info[temp + 21] << 8) + (UInt16)info[temp + 20]);
                    v32bg = (UInt32)(((UInt32)info[temp + 23] << 8) + (UInt32)info[temp + 22]);
                    // A zero voltage word is replaced by 1200, so every profile has a nonzero
                    // tVoltage.
                    if (v32bg == 0)
                        v32bg = 1200;
                    ocInfo.Memory_XMP_Profile_From_WMI18[i].tVoltage = v32bg;
                }

                // The CPU offset word is bytes 176–177, and bit 7 of byte 177, the word's top bit,
                // picks the sign. When it is set, the bit is cleared and the rest is kept
                // positive, so 0x8032 gives +50. When it is clear, the word is negated, so 0x0032
                // gives -50.
                v32bg = (UInt32)(((UInt32)info[177] << 8) + (UInt32)info[176]);
                //判斷正負bit
                if ((((UInt32)info[177] >> 7) & 1) == 1)
                {
                    UInt32 mask = v32bg ^ 0x8000;
                    ocInfo.CPU_default_voltage_offset_From_WMI18 = (Int32)mask;
                }
                else
                {
                    ocInfo.CPU_default_voltage_offset_From_WMI18 = (Int32)v32bg * ((-1));
                }
                dbugInfo = dbugInfo + "CPUOC_BG, Read_package_WMI18, CPU Volt Offset Default temp=" + v32bg.ToString() + ", ocInfo.CPU_default_voltage_offset_From_WMI18=" + ocInfo.CPU_default_voltage_offset_From_WMI18.ToString() + "\r\n";

                //核顯偏壓
                v32bg = (UInt32)(((UInt32)info[181] << 8) + (UInt32)info[180]);
                // The GT offset word at bytes 180–181 has no sign-bit test and is always negated:
                // 0x0064 gives -100, and 0 gives 0.
                ocInfo.CPU_default_voltage_GT_offset_From_WMI18 = (Int32)v32bg * ((-1));
                dbugInfo = dbugInfo + "CPUOC, Read_package_WMI18, GT Volt Offset Default temp=" + v32bg.ToString() + ", ocInfo.CPU_default_voltage_GT_offset_From_WMI18=" + ocInfo.CPU_default_voltage_GT_offset_From_WMI18.ToString() + "\r\n";

                // PL time comes from bytes 219–220 and, unlike PL1 and PL2, is stored unscaled.
                v32bg = (UInt32)(((UInt32)info[220] << 8) + (UInt32)info[219]);
                ocInfo.PLTime_Default_From_WMI18 = v32bg;
                dbugInfo = dbugInfo + "CPUOC, Read_package_WMI18, PL Time temp=" + v32bg.ToString() + ", ocInfo.PLTime_Default_From_WMI18=" + ocInfo.PLTime_Default_From_WMI18.ToString() + "\r\n";

                v32bg = (UInt32)(((UInt32)info[224] << 24) + ((UInt32)info[223] << 16) + ((UInt32)info[222] << 8) + (UInt32)info[221]);
                ocInfo.VR_Default_From_WMI18 = v32bg;
                dbugInfo = dbugInfo + "CPUOC, Read_package_WMI18, VR temp=" + v32bg.ToString() + ", ocInfo.VR_Default_From_WMI18=" + ocInfo.VR_Default_From_WMI18.ToString() + "\r\n";
                // An all-ones VR word marks auto. The raw value is still stored, and the merge
                // later casts it to -1.
                if (ocInfo.VR_Default_From_WMI18 == 0xffffffff)
                {
                    ocInfo.Default_VRAuto_From_WMI18 = true;
                }

                // Ten ratio bytes are read from offsets 208–211 and 213–218; byte 212 is not read.
                // Each byte widens to UInt32, so values range from 0 to 255, and 0 means no
                // override.
                ocInfo.default_Ratio1_From_WMI18 = info[208];

                ocInfo.default_Ratio2_From_WMI18 = info[209];

                ocInfo.default_Ratio3_From_WMI18 = info[210];

                ocInfo.default_Ratio4_From_WMI18 = info[211];

                ocInfo.default_Ratio5_From_WMI18 = info[213];

                ocInfo.default_Ratio6_From_WMI18 = info[214];

                ocInfo.default_Ratio7_From_WMI18 = info[215];

                ocInfo.default_Ratio8_From_WMI18 = info[216];

                ocInfo.default_Ratio9_From_WMI18 = info[217];

                ocInfo.default_Ratio10_From_WMI18 = info[218];

                // The decoded values are logged once, only when every step above has succeeded.
                DebugLog.WriteDbgLog2Inlog(dbugInfo);
            }
            catch (System.IO.IOException e)
            {
                // Only IOException is caught. It is logged when it carries a Source and then
                // rethrown unchanged, so init still stops. Any other exception passes through
                // without this log.
                if (e.Source != null) DebugLog.WriteDbgLog2Inlog("CPUOC, Read_package_WMI18 IOException: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// 初始化時取記憶體資訊
        /// </summary>
        private void GetMemoryInfo()
        {
            // Sums module capacity in MB and keeps the highest speed. Speed is reset to 0 first so
            // the search for the largest value below starts from 0.
            ulong mCapacity = 0;

            MyGarneliaMemory.Speed = 0;

            try
            {
                using (ManagementObjectSearcher wmiData =
                    new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PhysicalMemory"))
                using (ManagementObjectCollection modules = wmiData.Get())
                {
                    foreach (ManagementObject data in modules)
                    {
                        // Only modules whose FormFactor is 12 are counted. The unboxing cast
                        // throws if the property is not a UInt16, and the catch below turns that
                        // into a log line.
                        if ((UInt16)data["FormFactor"] == 12)
                        {
                            // Capacity is in bytes; dividing by 1048576 (1024 × 1024) gives whole
                            // MB, so 8589934592 becomes 8192.
                            ulong pcSize = (ulong)data["Capacity"];
                            // Convert size to MB 
                            pcSize /= 1048576;
                            mCapacity += pcSize;
                            // Each counted module overwrites Manufacturer, so the last module's
                            // name remains.
                            MyGarneliaMemory.Manufacturer = (string)data["Manufacturer"];

                            int mSpeed = Convert.ToInt32(data["Speed"].ToString());
                            // Using >= with Speed starting at 0 keeps the largest speed seen:
                            // modules at 3200 and 2933 leave 3200.
                            if (mSpeed >= MyGarneliaMemory.Speed)
                                MyGarneliaMemory.Speed = mSpeed;
                        }
                        data.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the scan but keeps what was summed so far, and the totals
                // below are still written.
                DebugLog.WriteDbgLog2Inlog("CPUOC, GetMemoryInfo excption = " + e.Message);
            }

            MyGarneliaMemory.Capacity = mCapacity;
            // size is the MB total expressed in GB with up to two decimals: 16384 gives 16, 12288
            // gives 12, and 15872 gives 15.5.
            myMemoryData.size = Math.Round((mCapacity / 1024.0), 2).ToString("#0.##");
        }

        /// <summary>
        /// control bar 用 : get_first_new()
        /// </summary>
        public void Get_First_INFO()
        {
            string dbugInfo = "";
            decimal min = 0, max = 0;
            decimal ratioMax = 0, ratioDefault = 0, ratioActive = 0;
            // min and max are the active values of controls 0x00 and 0x01, or 0 when absent.
            // Turbo_min multiplies them with the same formula as Loaded_Static_Data_From_XTU, so
            // 36 × 100 = 3600.
            if (TuningControls.Find(x => x.Id == 0x00) != null)
            {
                min = TuningControls.Find(x => x.Id == 0x00).ActiveValue;
            }

            if (TuningControls.Find(x => x.Id == 0x01) != null)
            {
                max = TuningControls.Find(x => x.Id == 0x01).ActiveValue;
            }

            if (TuningControls.Find(x => x.Id == 0x1D) != null)
            {
                // Convert.ToInt16 rounds decimals to the nearest integer, with .5 going to even,
                // and throws OverflowException above 32767.
                ratioMax = Convert.ToInt16(TuningControls.Find(x => x.Id == 0x1D).GetMaxPossibleValue());
                ratioDefault = Convert.ToInt16(TuningControls.Find(x => x.Id == 0x1D).DefaultValue);
                ratioActive = Convert.ToInt16(TuningControls.Find(x => x.Id == 0x1D).ActiveValue);
            }
            myCPUData.Turbo_min = (int)Math.Round(max * min, 0);
            dbugInfo = dbugInfo + "CPUOC, Get_First_INFO, myCPUData.Turbo_min=" + myCPUData.Turbo_min.ToString() + "\r\n";

            // Turbo_max here uses the default Core 1 ratio, not the active ratio used by
            // Loaded_Static_Data_From_XTU, so the two can differ. A reference of 100 with a
            // default of 47 and an active value of 49 gives 4700 here and 4900 there.
            myCPUData.Turbo_max = (int)Math.Round(max * ratioDefault);
            dbugInfo = dbugInfo + "CPUOC, Get_First_INFO, myCPUData.Turbo_max=" + myCPUData.Turbo_max.ToString() + "\r\n";
            
            // The memory maximum follows the same rule as in Loaded_Static_Data_From_XTU but is
            // stored in myMemoryData.speed_max.
            if (MonitorControls.Find(x => x.Id == 0x11) != null)
            {
                var ram_speed_max = MonitorControls.Find(x => x.Id == 0x11).Maximum;
                myMemoryData.speed_max = (int)ram_speed_max;
            }
            else
            {
                myMemoryData.speed_max = MyGarneliaMemory.Speed;
            }
            dbugInfo = dbugInfo + "CPUOC, Get_First_INFO, myMemoryData.speed_max=" + myMemoryData.speed_max.ToString() + "\r\n";

            DebugLog.WriteDbgLog2Inlog(dbugInfo);
        }

        /// <summary>
        /// Maps set_remote through a piecewise linear formula chosen by an exact TDP string. An
        /// unmatched string, including a different case such as 65w, returns set_remote unchanged.
        /// </summary>
        private int CalCPUTemp(string CPUTDP, int set_remote)
        {
            int ret = set_remote;
            double Cal_temp = 0;
            // For 84W and 88W, a value above 60 gives (t − 12) × 0.33 + 44, so 80 gives 66.44,
            // rounded to 66; at 60 or below the result is t − 1.
            if (CPUTDP == "84W" || CPUTDP == "88W")
            {
                if (set_remote > 60)
                {
                    Cal_temp = (set_remote - 12) * 0.33 + 44;
                }
                else
                {
                    Cal_temp = set_remote - 1;
                }
            }
            else if (CPUTDP == "65W")
            {
                // For 65W, a value above 50 gives (t − 35) × 0.41 + 43.7, so 70 gives 58.05,
                // rounded to 58; otherwise the result is t − 1.
                if (set_remote > 50)
                {
                    Cal_temp = (set_remote - 35) * 0.41 + 43.7;
                }
                else
                {
                    Cal_temp = set_remote - 1;
                }
            }
            else if (CPUTDP == "91W")
            {
                // For 91W, a value above 50 gives (t − 9) × 0.22 + 43.7, so 59 gives 54.7, rounded
                // to 55; otherwise the result is t − 5.
                if (set_remote > 50)
                {
                    Cal_temp = (set_remote - 9) * 0.22 + 43.7;
                }
                else
                {
                    Cal_temp = set_remote - 5;
                }
            }
            else if (CPUTDP == "35W")
            {
                // For 35W, a value above 32 gives t × 0.5 + 16, so 40 gives 36; at 32 or below t
                // is returned as is.
                if (set_remote > 32)
                {
                    Cal_temp = (set_remote - 0) * 0.5 + 16;
                }
                else
                {
                    Cal_temp = set_remote - 0;
                }
            }
            else if (CPUTDP == "47W")
            {
                // For 47W, a value above 26 gives t × 0.5 + 13, so 27 gives 26.5; otherwise t
                // itself is returned.
                if (set_remote > 26)
                {
                    Cal_temp = (set_remote - 0) * 0.5 + 13;
                }
                else
                {
                    Cal_temp = set_remote - 0;
                }
            }
            else
                Cal_temp = set_remote;
            // Math.Round with no mode rounds .5 to the even neighbour, so 26.5 becomes 26 and 27.5
            // becomes 28.
            ret = (int)Math.Round(Cal_temp, 0);
            return ret;
        }

        private void InitialiseCPUCounter()
        {
            // Reads total processor time across all CPUs, opened read-only.
            cpuCounter = new PerformanceCounter(
                "Processor",
                "% Processor Time",
                "_Total",
                true);
        }

        private void InitializeRAMCounter()
        {
            // Reads available physical memory in MB, opened read-only with no instance name.
            ramCounter = new PerformanceCounter(
                 "Memory",
                 "Available MBytes",
                 true);

        }

        /// <summary>
        /// Appends one current-ratio entry for each defaultInfo entry with the given id, copying
        /// its default ratio and leaving Description null. With no matching id nothing is added,
        /// and each call appends even if currentInfo already holds that id.
        /// </summary>
        private void AddCurrentRatio(int id, int ratio)
        {
            for (int i = 0; i < defaultInfo.CoreRatioInfos.Count; i++)
            {
                if ((int)defaultInfo.CoreRatioInfos[i].id == id)
                {
                    CoreRatioInfo info = new CoreRatioInfo();
                    info.id = (uint)id;
                    info.Current_Ratio = ratio;
                    info.Default_Ratio = defaultInfo.CoreRatioInfos[i].Default_Ratio;
                    currentInfo.CoreRatioInfos.Add(info);
                }
            }
            return;
        }

        public void SetCurrentRatio(int id, int ratio)
        {
            // CoreRatioInfo is a struct, so the indexer returns a copy, and the changed copy is
            // written back by removing the entry and appending it. The entry therefore moves to
            // the end: ids [1, 2, 3] updated for id 1 become [2, 3, 1]. The loop then reaches the
            // moved entry at the end and writes it again with the same ratio. An unknown id
            // changes nothing.
            for (int i = 0; i < currentInfo.CoreRatioInfos.Count; i++)
            {
                if ((int)currentInfo.CoreRatioInfos[i].id == id)
                {
                    CoreRatioInfo info = currentInfo.CoreRatioInfos[i];
                    info.Current_Ratio = ratio;
                    currentInfo.CoreRatioInfos.RemoveAt(i);
                    currentInfo.CoreRatioInfos.Add(info);
                }
            }
        }
    }
}
