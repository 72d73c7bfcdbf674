/*
 * Reads and writes CPU tuning and monitoring values through a native DLL. Most values live in
 * numbered settings pages, addressed by page, byte offset and length; a few go through
 * command-numbered get and set calls. Most getters allocate a zeroed buffer, let the native call
 * fill its first bytes, and convert it with BitConverter in machine byte order (little-endian on
 * typical Windows hardware), so an unmatched id yields 0. Setters turn the value into bytes with
 * BitConverter.GetBytes and write only the first length bytes. Methods that call the extern
 * overloads directly let exceptions reach the caller. The class keeps no state, so calls need no
 * order.
 */
using System;
using System.ServiceProcess;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
/*Import GalaSoft.MvvmLight.dll*/
using GalaSoft.MvvmLight.Messaging;

namespace ConsoleCPUOC_Background
{
	class DCHU
	{
		/// <summary>
		/// Ids for the override slots read by GetCoreVoltageOffset: each maps to a 4-byte value in
		/// page 9 at offset 40 + 4 × (id − 3500), so 3500 reads 40 and 3515 reads 100.
		/// </summary>
		const int OVERRIDE_VOLTAGE_AC_VCore = 3500;
		const int OVERRIDE_VOLTAGE_AC_VCCIO = 3501;
		const int OVERRIDE_VOLTAGE_AC_VCCSA = 3502;
		const int OVERRIDE_VOLTAGE_AC_VOLTAGE_UNCORE = 3503;
		const int OVERRIDE_VOLTAGE_AC_GT_UNSLICE = 3504;
		const int OVERRIDE_VOLTAGE_AC_GT_PSLICE = 3505;
		const int OVERRIDE_VOLTAGE_AC_Ring = 3506;
		const int OVERRIDE_VOLTAGE_AC_VNN = 3507;
		const int OVERRIDE_VOLTAGE_AC_Display = 3508;
		const int OVERRIDE_VOLTAGE_AC_Slice_1 = 3509;
		const int OVERRIDE_VOLTAGE_AC_Slice_2 = 3510;
		const int OVERRIDE_VOLTAGE_AC_Slice_3 = 3511;
		const int OVERRIDE_VOLTAGE_AC_Slice_4 = 3512;
		const int OVERRIDE_VOLTAGE_AC_Slice_5 = 3513;
		const int OVERRIDE_VOLTAGE_AC_Slice_6 = 3514;
		const int OVERRIDE_VOLTAGE_AC_Slice_7 = 3515;

		/// <summary>
		/// Ratio ids used by GetCPUCoreRatioCurrentValue and SetCoreRatio; the ids are not
		/// contiguous, but they map in order to the single bytes at page 6 offsets 53 to 60.
		/// </summary>
		const int SetCPURATIO0 = 29;
		const int SetCPURATIO1 = 30;
		const int SetCPURATIO2 = 31;
		const int SetCPURATIO3 = 32;
		const int SetCPURATIO4 = 42;
		const int SetCPURATIO5 = 43;
		const int SetCPURATIO6 = 96;
		const int SetCPURATIO7 = 97;

		/// <summary>
		/// Ids for the page 9 offset slots: id 164 + n maps to the 4 bytes at offset 4n, so 164
		/// reads 0 and 173 reads 36, just before the override slots that start at 40.
		/// </summary>
		const int SetCOREVOLTOFFSET1 = 164;
		const int SetCOREVOLTOFFSET2 = 165;
		const int SetCOREVOLTOFFSET3 = 166;
		const int SetCOREVOLTOFFSET4 = 167;
		const int SetCOREVOLTOFFSET5 = 168;
		const int SetCOREVOLTOFFSET6 = 169;
		const int SetCOREVOLTOFFSET7 = 170;
		const int SetCOREVOLTOFFSET8 = 171;
		const int SetCOREVOLTOFFSET9 = 172;
		const int SetCOREVOLTOFFSET10 = 173;

		/// <summary>
		/// Native entry points. The public methods below with the same names are overloads: passing
		/// the buffer as ref byte selects the extern, while passing a byte[] selects the managed
		/// wrapper that catches exceptions.
		/// </summary>
		[DllImport("InsydeDCHU.dll", EntryPoint = "GetDCHU_Data_Integer")]
		static extern int GetDCHU_Data_Integer(int command, ref int data);

		[DllImport("InsydeDCHU.dll", EntryPoint = "SetDCHU_Data")]
		public static extern int SetDCHU_Data(int command, byte[] buffer, int length);

		[DllImport("InsydeDCHU.dll", EntryPoint = "GetDCHU_Data_Buffer")]
		public static extern int GetDCHU_Data_Buffer(int command, ref byte buffer);

		[DllImport("InsydeDCHU.dll", EntryPoint = "ReadAppSettings")]
		public static extern int ReadAppSettings(int page, int offset, int length, ref byte buffer);

		[DllImport("InsydeDCHU.dll", EntryPoint = "WriteAppSettings")]
		public static extern int WriteAppSettings(int page, int offset, int length, ref byte buffer);

		/// <summary>
		/// Every member is static, so an instance carries nothing.
		/// </summary>
		public DCHU()
		{

		}
		/// <summary>
		/// Reads one byte from page 1 at offset 1 through the catching wrapper, so a failed native
		/// read already comes back as 0; the catch here logs to the event log and also returns 0.
		/// </summary>
		public static int GetPowerMode()
		{
			int Page = 1;
			int Offset_PowerMode = 1;
			int Len = 1;

			byte[] Power_Mode;
			int mode;
			try
			{
				Power_Mode = ReadAppSettings(Page, Offset_PowerMode, Len);
				// The wrapper returns an array of the requested length 1 even on failure, so index
				// 0 is in range.
				mode = Power_Mode[0];
			}
			catch
			{
				DebugLog.WriteDbgLog2Outlog("CPUOC_BG, GetPowerMode error.");
				mode = 0;
			}
			return mode;
		}
		/// <summary>
		/// Sends a uint to a command as its 4 bytes, e.g. data 1 becomes {1,0,0,0} with length 4 on
		/// a little-endian machine. Returns 1 whenever the native call returns without throwing,
		/// whatever its own result, and 0 if it throws.
		/// </summary>
		public static int SetWMI(int command, uint data)
		{
			byte[] pack1 = new byte[256];

			try
			{
				//You'll have to convert the number to a byte array pack
				pack1 = BitConverter.GetBytes(data); //data unit

				SetDCHU_Data(command, pack1, pack1.Length);
			}
			catch
			{
				return 0;
			}
			return 1;
		}
		/// <summary>
		/// Plain pass-through to the extern integer getter; it returns the native result and
		/// catches nothing.
		/// </summary>
		public static int GetDCHU_Data(int command, ref int data)
		{
			return GetDCHU_Data_Integer(command, ref data);
		}
		/// <summary>
		/// Uses the same numeric string as both the command and the first payload byte, with the
		/// string's character count as length: "42" sends command 42, byte 42, length 2. A
		/// non-numeric string throws FormatException, a number outside 0..255 throws
		/// OverflowException at Convert.ToByte, and null parses to 0 at both conversions but then
		/// throws at strData.Length.
		/// </summary>
		public static int SetDCHU_Data(string strData)
		{
			int command = Convert.ToInt32(strData);

			byte[] pack1 = new byte[256];
			pack1[0] = Convert.ToByte(strData);
			return SetDCHU_Data(command, pack1, strData.Length);
		}
		/// <summary>
		/// Plain pass-through to the extern buffer getter; buffer is the first byte of the caller's
		/// array, and nothing is caught here.
		/// </summary>
		public static int GetDCHU_Data(int command, ref byte buffer)
		{
			return GetDCHU_Data_Buffer(command, ref buffer);
		}
		/// <summary>
		/// Managed wrapper that writes length bytes from buffer and returns the native result. A
		/// null or empty array throws at buffer[0] inside the try, as does a missing DLL, and each
		/// of these returns 0.
		/// </summary>
		public static int WriteAppSettings(int page, int offset, int length, byte[] buffer)
		{
			int ret;
			try
			{
				ret = WriteAppSettings(page, offset, length, ref buffer[0]);
			}
			catch
			{
				return 0;
			}
			return ret;
		}
		/// <summary>
		/// Allocates a zeroed array of length bytes and returns it even when the native read
		/// throws, so a failure looks like stored zeros. Length 0 fails at buffer[0] inside the try
		/// and yields an empty array; a negative length throws before the try.
		/// </summary>
		public static byte[] ReadAppSettings(int page, int offset, int length)
		{
			byte[] buffer = new byte[length];
			try
			{
				ReadAppSettings(page, offset, length, ref buffer[0]);
			}
			catch
			{
			}
			return buffer;
		}
		/// <summary>
		/// Reads the 4-byte int at page 6 offset 33, written back by SetPowerLimit1CurrentValue; it
		/// sits before the int at 37 and the float at 41.
		/// </summary>
		public static int GetPowerLimit1CurrentValue()
		{
			byte[] PowerLimit1CurrentValue = new byte[4];
			ReadAppSettings(6, 33, 4, ref PowerLimit1CurrentValue[0]);
			return System.BitConverter.ToInt32(PowerLimit1CurrentValue, 0);
		}
		//Get Power Limit Time
		public static float GetPowerLimitTimeValue()
		{
			// The stored bytes are an IEEE single, so they must be written through
			// SetPowerLimitTimeCurrentValue's float, not as an int.
			byte[] PowerLimitTimeValue = new byte[4];
			ReadAppSettings(6, 41, 4, ref PowerLimitTimeValue[0]);
			return System.BitConverter.ToSingle(PowerLimitTimeValue, 0);
		}
		//Get Power Limit 2 Current Value
		public static int GetPowerLimit2CurrentValue()
		{
			byte[] PowerLimit2CurrentValue = new byte[4];
			ReadAppSettings(6, 37, 4, ref PowerLimit2CurrentValue[0]);
			return System.BitConverter.ToInt32(PowerLimit2CurrentValue, 0);
		}

		/// <summary>
		/// Only one byte is read into a 4-byte zeroed buffer, so the result is 0..255; SetCPUVRAuto
		/// writes the same byte.
		/// </summary>
		public static int GetCPUVRAuto()
		{
			byte[] CPUVRAuto = new byte[4];
			ReadAppSettings(6, 74, 1, ref CPUVRAuto[0]);
			return System.BitConverter.ToInt32(CPUVRAuto, 0);
		}
		//GetCPU VR CurrentValue
		public static int GetCPUVRCurrentValue()
		{
			byte[] CPUVRCurrentValue = new byte[4];
			ReadAppSettings(6, 49, 4, ref CPUVRCurrentValue[0]);
			return System.BitConverter.ToInt32(CPUVRCurrentValue, 0);
		}
		//get CPU Voltage Offset
		public static int GetCPUVoltageOffset()
		{
			// Reads back the int that SetCoreVoltage writes at offset 61.
			byte[] CPUVoltageOffset = new byte[4];
			ReadAppSettings(6, 61, 4, ref CPUVoltageOffset[0]);
			return System.BitConverter.ToInt32(CPUVoltageOffset, 0);
		}
		//Get Graphics Voltage
		public static int GetGraphicsVoltage()
		{
			// Paired with SetGraphicsVoltage, which writes the same 4 bytes at offset 69.
			byte[] GraphicsVoltage = new byte[4];
			ReadAppSettings(6, 69, 4, ref GraphicsVoltage[0]);
			return System.BitConverter.ToInt32(GraphicsVoltage, 0);
		}

		/// <summary>
		/// Reads the float at page 6 offset 65, the slot written by SetOverrideVoltage.
		/// </summary>
		public static float GetP1OverrideVoltageValue()
		{
			byte[] overrideV = new byte[4];
			ReadAppSettings(6, 65, 4, ref overrideV[0]);
			return System.BitConverter.ToSingle(overrideV, 0);
		}
		/// <summary>
		/// An unknown id skips every case and returns 0 from the zeroed buffer. Examples: id 166
		/// reads page 9 offset 8, and id 3509 reads offset 76. Native exceptions propagate.
		/// </summary>
		public static int GetCoreVoltageOffset(int id)
		{
			byte[] buffer = new byte[4];
			switch (id)
			{
				case SetCOREVOLTOFFSET1:
					{
						ReadAppSettings(9, 0, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET2:
					{
						ReadAppSettings(9, 4, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET3:
					{
						ReadAppSettings(9, 8, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET4:
					{

						ReadAppSettings(9, 12, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET5:
					{
						ReadAppSettings(9, 16, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET6:
					{
						ReadAppSettings(9, 20, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET7:
					{
						ReadAppSettings(9, 24, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET8:
					{
						ReadAppSettings(9, 28, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET9:
					{
						ReadAppSettings(9, 32, 4, ref buffer[0]);
						break;
					}
				case SetCOREVOLTOFFSET10:
					{
						ReadAppSettings(9, 36, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_VCore:
					{

						ReadAppSettings(9, 40, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_VCCIO:
					{

						ReadAppSettings(9, 44, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_VCCSA:
					{
						ReadAppSettings(9, 48, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_VOLTAGE_UNCORE:
					{

						ReadAppSettings(9, 52, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_GT_UNSLICE:
					{
						ReadAppSettings(9, 56, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_GT_PSLICE:
					{
						ReadAppSettings(9, 60, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Ring:
					{
						ReadAppSettings(9, 64, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_VNN:
					{
						ReadAppSettings(9, 68, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Display:
					{

						ReadAppSettings(9, 72, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_1:
					{

						ReadAppSettings(9, 76, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_2:
					{

						ReadAppSettings(9, 80, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_3:
					{

						ReadAppSettings(9, 84, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_4:
					{

						ReadAppSettings(9, 88, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_5:
					{

						ReadAppSettings(9, 92, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_6:
					{
						ReadAppSettings(9, 96, 4, ref buffer[0]);
						break;
					}
				case OVERRIDE_VOLTAGE_AC_Slice_7:
					{
						ReadAppSettings(9, 100, 4, ref buffer[0]);
						break;
					}
			}
			// ToInt32 uses machine byte order, so on a little-endian machine {0x10,0,0,0} gives
			// 16.
			return System.BitConverter.ToInt32(buffer, 0);
		}
		/// <summary>
		/// Each id reads 2 bytes, at 2-byte spacing. A value above 0x7FFF comes back negative,
		/// for example 0xFFFF gives -1. Unknown ids return 0.
		/// </summary>
		public static short GetOtherOverrideVoltageValue(int id)
		{
			byte[] buffer = new byte[2];
			switch (id)
			{
				// Id 141 is the only one read from page 6; the rest come from page 9, starting at
				// offset 208. Id 149 reads 222, and 2500 continues the run at 224 up to 2515 at
				// 254.
				case 141:
					{
						ReadAppSettings(6, 211, 2, ref buffer[0]);
						break;
					}
				case 142:
					{
						ReadAppSettings(9, 208, 2, ref buffer[0]);
						break;
					}
				case 143:
					{
						ReadAppSettings(9, 210, 2, ref buffer[0]);
						break;
					}
				case 144:
					{
						ReadAppSettings(9, 212, 2, ref buffer[0]);
						break;
					}
				case 145:
					{
						ReadAppSettings(9, 214, 2, ref buffer[0]);
						break;
					}
				case 146:
					{
						ReadAppSettings(9, 216, 2, ref buffer[0]);
						break;
					}
				case 147:
					{

						ReadAppSettings(9, 218, 2, ref buffer[0]);
						break;
					}
				case 148:
					{

						ReadAppSettings(9, 220, 2, ref buffer[0]);
						break;
					}
				case 149:
					{

						ReadAppSettings(9, 222, 2, ref buffer[0]);
						break;
					}
				case 2500:
					{
						ReadAppSettings(9, 224, 2, ref buffer[0]);
						break;
					}
				case 2501:
					{
						ReadAppSettings(9, 226, 2, ref buffer[0]);
						break;
					}
				case 2502:
					{
						ReadAppSettings(9, 228, 2, ref buffer[0]);
						break;
					}
				case 2503:
					{
						ReadAppSettings(9, 230, 2, ref buffer[0]);
						break;
					}
				case 2504:
					{
						ReadAppSettings(9, 232, 2, ref buffer[0]);
						break;
					}
				case 2505:
					{
						ReadAppSettings(9, 234, 2, ref buffer[0]);
						break;
					}
				case 2506:
					{
						ReadAppSettings(9, 236, 2, ref buffer[0]);
						break;
					}
				case 2507:
					{
						ReadAppSettings(9, 238, 2, ref buffer[0]);
						break;
					}
				case 2508:
					{

						ReadAppSettings(9, 240, 2, ref buffer[0]);
						break;
					}
				case 2509:
					{
						ReadAppSettings(9, 242, 2, ref buffer[0]);
						break;
					}
				case 2510:
					{
						ReadAppSettings(9, 244, 2, ref buffer[0]);
						break;
					}
				case 2511:
					{
						ReadAppSettings(9, 246, 2, ref buffer[0]);
						break;
					}
				case 2512:
					{

						ReadAppSettings(9, 248, 2, ref buffer[0]);
						break;
					}
				case 2513:
					{

						ReadAppSettings(9, 250, 2, ref buffer[0]);
						break;
					}
				case 2514:
					{
						ReadAppSettings(9, 252, 2, ref buffer[0]);
						break;
					}
				case 2515:
					{
						ReadAppSettings(9, 254, 2, ref buffer[0]);
						break;
					}
			}
			return (Int16)BitConverter.ToUInt16(buffer, 0);
		}
		/// <summary>
		/// Reads one byte per id into a 4-byte zeroed buffer, so results are 0..255 and unknown ids
		/// give 0. Ids 107 and 108 read offsets 75 and 76, and 4500 + n reads 77 + n, so 4515 reads
		/// 92.
		/// </summary>
		public static int GetCPUCoreRatioCurrentValue(int id)
		{
			byte[] buffer = new byte[4];
			switch (id)
			{
				case SetCPURATIO0:
					{
						ReadAppSettings(6, 53, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO1:
					{
						ReadAppSettings(6, 54, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO2:
					{
						ReadAppSettings(6, 55, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO3:
					{
						ReadAppSettings(6, 56, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO4:
					{

						ReadAppSettings(6, 57, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO5:
					{
						ReadAppSettings(6, 58, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO6:
					{

						ReadAppSettings(6, 59, 1, ref buffer[0]);
						break;
					}
				case SetCPURATIO7:
					{

						ReadAppSettings(6, 60, 1, ref buffer[0]);
						break;
					}
				case 107:
					{
						ReadAppSettings(6, 75, 1, ref buffer[0]);
						break;
					}
				case 108:
					{
						ReadAppSettings(6, 76, 1, ref buffer[0]);
						break;
					}
				case 4500:
					{
						ReadAppSettings(6, 77, 1, ref buffer[0]);
						break;
					}
				case 4501:
					{
						ReadAppSettings(6, 78, 1, ref buffer[0]);
						break;
					}
				case 4502:
					{
						ReadAppSettings(6, 79, 1, ref buffer[0]);
						break;
					}
				case 4503:
					{
						ReadAppSettings(6, 80, 1, ref buffer[0]);
						break;
					}
				case 4504:
					{
						ReadAppSettings(6, 81, 1, ref buffer[0]);
						break;
					}
				case 4505:
					{
						ReadAppSettings(6, 82, 1, ref buffer[0]);
						break;
					}
				case 4506:
					{
						ReadAppSettings(6, 83, 1, ref buffer[0]);
						break;
					}
				case 4507:
					{
						ReadAppSettings(6, 84, 1, ref buffer[0]);
						break;
					}
				case 4508:
					{
						ReadAppSettings(6, 85, 1, ref buffer[0]);
						break;
					}
				case 4509:
					{

						ReadAppSettings(6, 86, 1, ref buffer[0]);
						break;
					}
				case 4510:
					{
						ReadAppSettings(6, 87, 1, ref buffer[0]);
						break;
					}
				case 4511:
					{

						ReadAppSettings(6, 88, 1, ref buffer[0]);
						break;
					}
				case 4512:
					{

						ReadAppSettings(6, 89, 1, ref buffer[0]);
						break;
					}
				case 4513:
					{

						ReadAppSettings(6, 90, 1, ref buffer[0]);
						break;
					}
				case 4514:
					{

						ReadAppSettings(6, 91, 1, ref buffer[0]);
						break;
					}
				case 4515:
					{

						ReadAppSettings(6, 92, 1, ref buffer[0]);
						break;
					}

			}
			return System.BitConverter.ToInt32(buffer, 0);
		}

		//Get CPU Voltage Mode
		public static int GetCPUVoltageMode()
		{
			// Offset 73 is a single byte that SetCPUVoltageMode and SetVoltageMode both write.
			byte[] VModeData = new byte[4];
			ReadAppSettings(6, 73, 1, ref VModeData[0]);
			return System.BitConverter.ToInt32(VModeData, 0);
		}

		//Set CPUVoltageMode
		public static void SetCPUVoltageMode(int mode)
		{
			// Only the low byte of mode is written, so 256 stores 0 and −1 stores 255 on a
			// little-endian machine; the extern is called directly, so errors propagate.
			byte[] VModeData = BitConverter.GetBytes(mode);
			WriteAppSettings(6, 73, 1, ref VModeData[0]);
		}
		/// <summary>
		/// Mirrors the id-to-offset table of GetCPUCoreRatioCurrentValue and writes the low byte of
		/// ratio, so a ratio of 300 (0x12C) is stored as 44; an unknown id writes nothing.
		/// </summary>
		public static void SetCoreRatio(int id, int ratio)
		{
			byte[] RatioCPU = BitConverter.GetBytes(ratio);
			switch (id)
			{
				case SetCPURATIO0:
					{
						WriteAppSettings(6, 53, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO1:
					{
						WriteAppSettings(6, 54, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO2:
					{
						WriteAppSettings(6, 55, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO3:
					{
						WriteAppSettings(6, 56, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO4:
					{
						WriteAppSettings(6, 57, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO5:
					{
						WriteAppSettings(6, 58, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO6:
					{

						WriteAppSettings(6, 59, 1, ref RatioCPU[0]);
						break;
					}
				case SetCPURATIO7:
					{
						WriteAppSettings(6, 60, 1, ref RatioCPU[0]);
						break;
					}
				case 107:
					{
						WriteAppSettings(6, 75, 1, ref RatioCPU[0]);
						break;
					}
				case 108:
					{
						WriteAppSettings(6, 76, 1, ref RatioCPU[0]);
						break;
					}
				case 4500:
					{
						WriteAppSettings(6, 77, 1, ref RatioCPU[0]);
						break;
					}
				case 4501:
					{

						WriteAppSettings(6, 78, 1, ref RatioCPU[0]);
						break;
					}
				case 4502:
					{

						WriteAppSettings(6, 79, 1, ref RatioCPU[0]);
						break;
					}
				case 4503:
					{
						WriteAppSettings(6, 80, 1, ref RatioCPU[0]);
						break;
					}
				case 4504:
					{

						WriteAppSettings(6, 81, 1, ref RatioCPU[0]);
						break;
					}
				case 4505:
					{

						WriteAppSettings(6, 82, 1, ref RatioCPU[0]);
						break;
					}
				case 4506:
					{
						WriteAppSettings(6, 83, 1, ref RatioCPU[0]);
						break;
					}
				case 4507:
					{

						WriteAppSettings(6, 84, 1, ref RatioCPU[0]);
						break;
					}
				case 4508:
					{
						WriteAppSettings(6, 85, 1, ref RatioCPU[0]);
						break;
					}
				case 4509:
					{
						WriteAppSettings(6, 86, 1, ref RatioCPU[0]);
						break;
					}
				case 4510:
					{

						WriteAppSettings(6, 87, 1, ref RatioCPU[0]);
						break;
					}
				case 4511:
					{
						WriteAppSettings(6, 88, 1, ref RatioCPU[0]);
						break;
					}
				case 4512:
					{
						WriteAppSettings(6, 89, 1, ref RatioCPU[0]);
						break;
					}
				case 4513:
					{
						WriteAppSettings(6, 90, 1, ref RatioCPU[0]);
						break;
					}
				case 4514:
					{
						WriteAppSettings(6, 91, 1, ref RatioCPU[0]);
						break;
					}
				case 4515:
					{
						WriteAppSettings(6, 92, 1, ref RatioCPU[0]);
						break;
					}
			}
		}
		/// <summary>
		/// Offsets 27 to 32 of page 6 are single-byte fields; each setter for them writes only the
		/// low byte of its int and calls the extern directly, without catching exceptions.
		/// </summary>
		public static void SetPerformanceCoreNumber(int number)
		{
			byte[] buffer = BitConverter.GetBytes(number);
			WriteAppSettings(6, 29, 1, ref buffer[0]); //write buffer
		}
		public static void SetEfficientCoreNumber(int number)
		{
			byte[] buffer = BitConverter.GetBytes(number);
			WriteAppSettings(6, 30, 1, ref buffer[0]);

		}
		public static void SetIsSavedFlag(int v)
		{

			byte[] buffer = BitConverter.GetBytes(v);

			WriteAppSettings(6, 32, 1, ref buffer[0]);
		}
		/// <summary>
		/// Offsets 33, 37, 41, 49, 61, 65 and 69 take full 4-byte values that match the getters
		/// reading them back; 41 and 65 hold floats, the others ints.
		/// </summary>
		public static void SetPowerLimit1CurrentValue(int PL1)
		{

			byte[] buffer = BitConverter.GetBytes(PL1);

			WriteAppSettings(6, 33, 4, ref buffer[0]);
		}
		public static void SetPowerLimitTimeCurrentValue(float PL_Time)
		{

			byte[] buffer = BitConverter.GetBytes(PL_Time);

			WriteAppSettings(6, 41, 4, ref buffer[0]);
		}
		public static void SetPowerLimit2CurrentValue(int PL2)
		{

			byte[] buffer = BitConverter.GetBytes(PL2);

			WriteAppSettings(6, 37, 4, ref buffer[0]);

		}
		public static void SetCPUVR(int VR_Limit)
		{
			byte[] buffer = BitConverter.GetBytes(VR_Limit);
			WriteAppSettings(6, 49, 4, ref buffer[0]);

		}
		public static void SetCoreVoltage(int voltage)
		{
			byte[] buffer = BitConverter.GetBytes(voltage);

			WriteAppSettings(6, 61, 4, ref buffer[0]);
		}
		public static void SetGraphicsVoltage(int voltage)
		{
			byte[] buffer = BitConverter.GetBytes(voltage);

			WriteAppSettings(6, 69, 4, ref buffer[0]);
		}
		/// <summary>
		/// Fills a 256-byte zeroed array from the buffer getter for command. If the native call
		/// throws, the zeros are returned, so a failure cannot be told apart from a reply of zeros.
		/// </summary>
		public static byte[] GetWMIPackage(int command)
		{


			byte[] buffer = new byte[256];
			try
			{
				GetDCHU_Data_Buffer(command, ref buffer[0]);
			}
			catch
			{
			}

			return buffer;
		}

		public static void SetCPUVRAuto(int auto)
		{
			byte[] buffer = BitConverter.GetBytes(auto);

			WriteAppSettings(6, 74, 1, ref buffer[0]);
		}

		/// <summary>
		/// Writes offset 73 through the managed wrapper, so exceptions are swallowed, whereas
		/// SetCPUVoltageMode writes the same byte but lets them propagate.
		/// </summary>
		public static void SetVoltageMode(int mode)
		{

			byte[] buffer = BitConverter.GetBytes(mode);

			WriteAppSettings(6, 73, 1, buffer);
		}
		public static void SetOverrideVoltage(float OverRide)
		{

			byte[] buffer = BitConverter.GetBytes(OverRide);

			WriteAppSettings(6, 65, 4, ref buffer[0]);

		}
		
		/// <summary>
		/// Monitoring values sit in page 6 ahead of the settings: a 4-byte int at 9, an 8-byte
		/// double at 13, single bytes at 21 and 22, and a 4-byte int at 23.
		/// </summary>
		public static int GetCPU_Freq()
		{
			byte[] CPU_Freq = new byte[4];
			ReadAppSettings(6, 9, 4, ref CPU_Freq[0]);
			return System.BitConverter.ToInt32(CPU_Freq, 0);
		}
		public static double GetCPU_Voltage()
		{
			byte[] CPU_Voltage = new byte[8];
			ReadAppSettings(6, 13, 8, ref CPU_Voltage[0]);
			return System.BitConverter.ToDouble(CPU_Voltage, 0);
		}
		/// <summary>
		/// Reads one byte, giving 0..255; GetCPU_Temperature reads the next byte, at 22, the same
		/// way.
		/// </summary>
		public static int GetCPU_Utilization()
		{
			byte[] CPU_utilization = new byte[4];
			ReadAppSettings(6, 21, 1, ref CPU_utilization[0]);
			return System.BitConverter.ToInt32(CPU_utilization, 0);
		}
		public static int GetRAMClock()
		{
			byte[] RAMClock = new byte[4];
			ReadAppSettings(6, 23, 4, ref RAMClock[0]);
			return System.BitConverter.ToInt32(RAMClock, 0);
		}
		public static int GetCPU_Temperature()
		{
			byte[] cpu_temperature = new byte[4];
			ReadAppSettings(6, 22, 1, ref cpu_temperature[0]);
			return System.BitConverter.ToInt32(cpu_temperature, 0);
		}

		
		/// <summary>
		/// Offset 31 is shared with GetFullScreen, which reads the byte back as 0..255.
		/// </summary>
		public static void SetFullScreen(int fullScreen)
		{
			byte[] buffer = BitConverter.GetBytes(fullScreen);

			WriteAppSettings(6, 31, 1, ref buffer[0]);
		}
		//GetFullScreen
		public static int GetFullScreen()
		{
			byte[] FullScreen = new byte[4];
			ReadAppSettings(6, 31, 1, ref FullScreen[0]);
			return System.BitConverter.ToInt32(FullScreen, 0);
		}
		/// <summary>
		/// Two separate one-byte writes, major at 27 and then minor at 28; if the second throws,
		/// the first is already stored.
		/// </summary>
		public static void SetXTUVersion(int major, int minor)
		{
			byte[] VersionMajor = BitConverter.GetBytes(major);

			WriteAppSettings(6, 27, 1, ref VersionMajor[0]);

			byte[] VersionMinor = BitConverter.GetBytes(minor);

			WriteAppSettings(6, 28, 1, ref VersionMinor[0]);
		}
	}
}
