/*
 * Writes diagnostic strings to Windows event logs. Each writer first checks that its target log
 * exists; it returns false without writing when the log is absent, and true after writing.
 */
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using System.Timers;
/*Import GalaSoft.MvvmLight.dll*/
using GalaSoft.MvvmLight.Messaging;

namespace ConsoleCPUOC_Background
{
	class DebugLog
	{
		public static bool IsOutLogSourceExist()
		{

			return System.Diagnostics.EventLog.Exists("OutLog");
		}

		public static bool IsPowerBiosServerLogSourceExist()
		{
			return System.Diagnostics.EventLog.Exists("PowerBiosServerLog");

		}
		public static bool WriteDbgLog2Outlog(string log)
		{
			if (!System.Diagnostics.EventLog.Exists("OutLog"))
			{
				return false;
			}
			// The using block disposes the EventLog after each entry, so nothing stays open
			// between calls.
			using (EventLog eventLog = new EventLog())
			{
				eventLog.Source = "PowerBIOSServer_Out";
				eventLog.Log = "OutLog";

				eventLog.WriteEntry(log);
			}
			return true;
		}
		public static bool WriteDbgLog2Inlog(string log)
		{
			if (!System.Diagnostics.EventLog.Exists("PowerBiosServerLog"))
			{
				return false;
			}
			using (EventLog eventLog = new EventLog())
			{
				eventLog.Source = "PowerBIOSServerSource";
				eventLog.Log = "PowerBIOSServerLog";

				eventLog.WriteEntry(log);
			}
			return true;
		}
	}	
}
