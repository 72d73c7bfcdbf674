/*
 * Wraps the static DCHU interface in instance methods. Readings such as frequency, temperature and
 * utilization pass straight through. Feature checks read a DCHU data word by index and test one
 * bit. App settings are read and written as (module, sub-item, size) triples, often into a
 * one-byte buffer passed by reference to its first element. GetCustomId feeds both the language
 * remap and the graphics voltage gate, so each of those calls issues its own WMI package read. No
 * state is kept between calls.
 */
using System;
using ConsoleCPUOC_Background;

namespace CPUOC_Background.Model
{
    class DCHUModel
    {
        public DCHUModel() { }

        public int GetCPUFrequency()
        {
            return DCHU.GetCPU_Freq();
        }
     
        public string GetCPUVoltage()
        {
            return DCHU.GetCPU_Voltage().ToString();
        }

        public int GetCPUTemperature()
        {
            return DCHU.GetCPU_Temperature();
        }

        public int GetCPUUtilization()
        {
            return DCHU.GetCPU_Utilization();
        }

        public int GetMemoryFrequency()
        {
            return DCHU.GetRAMClock();
        }

        public bool IsSupport_CPUOC_WMI16()
        {
            int value0 = 0;
            byte[] dchu_data;
            // The data word at index 16 is split into its bytes and only the first byte is tested;
            // on a little-endian machine that is the low byte, so the check equals testing 0x40 in
            // the int.
            DCHU.GetDCHU_Data(16, ref value0);
            dchu_data = BitConverter.GetBytes(value0);
            if ((dchu_data[0] & 0x40) == 0x0)
            {
                return false;
            }
            else
                return true;
        }

        public bool IsSupport_CPUOC_Wmi122Bit23()
        {
            int value0 = 0;
            DCHU.GetDCHU_Data(122, ref value0);
            // 0x400000*2 is 0x800000, the mask for bit 23 of the data word at index 122.
            if ((value0 & (0x400000*2)) == 0x0)
            {
                return false;
            }
            else
                return true;
        }

        public bool IsControlCenterControlCPU_UnderVolting()
        {
            int value0 = 0;
             // Returns true when bit 0x40 of data word 96 is clear and false when it is set;
             // CheckUnderVoltingController performs the same test.
             DCHU.GetDCHU_Data(96, ref value0);
             if ((value0 & (0x40)) == (0x40))
             {
                 return false;
             }
             else
                 return true;

        }

        public byte GetCustomId()
        {
            byte[] bSKUID = new byte[256];
            // The returned package replaces the allocated array, and byte 2 of it is the custom id
            // compared against Customer values; a package shorter than three bytes makes the
            // indexing throw.
            bSKUID = DCHU.GetWMIPackage(17);

            return bSKUID[2];
        }

        public byte GetUILanguage()
        {
            int moduleId = 1;
            int subItemId = 2;
            int size = 1;
            byte[] bUILanguage;
            byte language;

            try
            {
                // Any exception from the read or from GetCustomId, including an empty result, is
                // logged and yields language 0.
                bUILanguage = DCHU.ReadAppSettings(moduleId, subItemId, size);
                // Britedor language together with custom id 5 (MIVOLIX) is remapped to 0x12; every
                // other stored byte is returned unchanged.
                if (bUILanguage[0] == (Byte)Customer.Britedor && GetCustomId() == (int)Customer.MIVOLIX)
                {
                    language = 0x12;
                }
                else
                {
                    language = bUILanguage[0];
                }
            }
            catch (Exception err)
            {
                DebugLog.WriteDbgLog2Outlog("Get UILanguage Error, Message=" + err.Message);
                language = 0;
            }
            return language;
        }

        public int GetFullScreen()
        {
            return DCHU.GetFullScreen();
        }

        public void SetFullScreen(int fullScreen)
        {
            DCHU.SetFullScreen(fullScreen);
        }

        public int GetPowerMode()
        {
            int size = 1;
            byte[] powerMode = new byte[size];
            int subItemId = 1;
            int moduleId = 1;

            // Reads one byte of module 1, sub-item 1 into the single-element buffer;
            // GetCurrentPowerMode reads the same setting.
            DCHU.ReadAppSettings(moduleId, subItemId, size, ref powerMode[0]);
            return powerMode[0];
        }

        public void SetIsSaved(int isSaved)
        {
            // Size 1 is written starting at the first of the int's bytes; on a little-endian
            // machine that is the low byte, so 1 stores 1 and 256 stores 0.
            byte[] settings = BitConverter.GetBytes(isSaved);
            DCHU.WriteAppSettings(6, 32, 1, ref settings[0]);
        }

        public int GetIsSaved()
        {
            // The four-byte buffer starts zeroed and only its first byte is filled, so ToInt32
            // yields the stored byte, 0 to 255, on a little-endian machine.
            byte[] settings = new byte[4];
            DCHU.ReadAppSettings(6, 32, 1, ref settings[0]);
            int value = BitConverter.ToInt32(settings, 0);
            DebugLog.WriteDbgLog2Outlog("IsSaved= " + value.ToString());
            return value;
        }

        public void SetPowerLimit1CurrentValue(int pl1)
        {
            DCHU.SetPowerLimit1CurrentValue(pl1);
        }

        public void SetPowerLimitTimeCurrentValue(float plTime)
        {
            DCHU.SetPowerLimitTimeCurrentValue(plTime);
        }

        public void SetPowerLimit2CurrentValue(int pl2)
        {
            DCHU.SetPowerLimit2CurrentValue(pl2);
        }

        public void SetCPUVR(int vr)
        {
            DCHU.SetCPUVR(vr);
        }

        public void SetCPUVRAuto(bool auto)
        {
            // The DCHU call takes an int flag, so true maps to 1 and false to 0.
            if(auto)
                DCHU.SetCPUVRAuto(1);
            else
                DCHU.SetCPUVRAuto(0);
        }

        public void SetCoreVoltage(int offset)
        {
            DCHU.SetCoreVoltage(offset);
        }

        public void SetOverrideVoltage(float overRide)
        {
            DCHU.SetOverrideVoltage(overRide);
        }

        public void SetGraphicsVoltage(int gt)
        {
            // The graphics voltage offset is applied only when the custom id is Jalrevan5; on any
            // other id the call does nothing.
            if (GetCustomId() == (int)Customer.Jalrevan5)
            {
                DCHU.SetGraphicsVoltage(gt);
            }
        }

        public void SetCoreRatio(int id, int ratio)
        {
            DCHU.SetCoreRatio(id, ratio);
        }

        public bool CheckUnderVoltingController()
        {
            int value0 = 0;
            DCHU.GetDCHU_Data(96, ref value0);
            if ((value0 & (0x40)) == (0x40))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        public int GetCurrentPowerMode()
        {
            int size = 1;
            byte[] powerMode = new byte[size];
            int subItemId = 1;
            int moduleId = 1;

            DCHU.ReadAppSettings(moduleId, subItemId, size, ref powerMode[0]);
            return powerMode[0];
        }

        public int IsSaved()
        {
            byte[] settings = new byte[4];
            // Same read and conversion as GetIsSaved, but logged to the in-log with a CPUOC_BG
            // prefix.
            DCHU.ReadAppSettings(6, 32, 1, ref settings[0]);
            int value = BitConverter.ToInt32(settings, 0);
            DebugLog.WriteDbgLog2Inlog("CPUOC_BG, IsSaved= " + value.ToString());
            return value;
        }

        public int GetCoreRatioDefaultOffset()
        {
            byte[] settings = new byte[1];
            // Reads one byte from module 6, sub-item 252, returned as a value from 0 to 255.
            DCHU.ReadAppSettings(6, 252, 1, ref settings[0]);
            return settings[0];
        }

        /// <summary>
        /// These values are compared with the custom id byte from GetCustomId and with the stored
        /// language byte in GetUILanguage.
        /// </summary>
        public enum Customer
        {
            Standard = 0, 
            Jalrevan5  = 1,
            SOLRELOR      = 2,
            Dorletia   = 3, 
            Gigabyte = 4,
            MIVOLIX    = 5,
            Britedor  = 6
        }

        /// <summary>
        /// App-settings pages; EmGetB00D is the page that holds the per-second CPU information.
        /// </summary>
        public enum Xmodel
        {
            EmGetB00D = 6
        }
    }

    /// <summary>
    /// Offsets of the per-second CPU information in page EmGetB00D, as DCHU.GetCPU_Freq,
    /// GetCPU_Voltage, GetCPU_Utilization, GetCPU_Temperature and GetRAMClock read them.
    /// </summary>
    enum EmGetB00D
    {
        D_CPU_CLOCK = 9,
        D_CORE_VOLTAGE = 13,
        D_CPU_USAGE = 21,
        D_CPU_TEMPERATURE = 22,
        D_MC_FRENQUENCY = 23
    }
}
