/*
 * Once per second, samples CPU clock, core voltage, usage, temperature and memory frequency
 * through an XTUModel and WMI, and stores each as raw bytes in the DCHU EmGetB00D settings. When
 * the core voltage cannot be read, the average of the available voltage monitors goes into the
 * same slot instead. The timer is stopped once no UI process is found, but the tick that notices
 * this still writes its data. DoubleCheck writes a tuning value and re-reads it, and
 * CheckXTUService polls the XTU service and starts it when stopped. All state is static and shared
 * with the other parts of the partial class.
 */
using System;
using System.Timers;
using System.Linq;
using System.Security.AccessControl;
using Intel.Overclocking.SDK.Tuning;
using CPUOC_Background.View;
using System.Security.Principal;
using CPUOC_Background.Model;
using System.Management;
using System.Threading;
using System.Diagnostics;
using System.ServiceProcess;

namespace ConsoleCPUOC_Background
{
    partial class Program
    {
        static bool IsControlCenterControlCPUUnderVolting = false;
        /// <summary>
        /// Chooses, on every tick, between the XTU voltage reading and the averaged monitor value
        /// written by WriteAverageVoltage.
        /// </summary>
        static bool IsCoreVoltageReadable = true;
        static System.Timers.Timer GetXTUPerSecond_Timer = new System.Timers.Timer();
        static DCHUModel dchuModel = new DCHUModel();
        /// <summary>
        /// Created lazily on the first tick and then reused by every later tick.
        /// </summary>
        static XTUModel xtuModel_PerSecond = null;
        static int GarneliaID = 0;
        static int X170KM_G = 30485;
        static int PDxxPNx = 26101;
        static battery BAT_PowerStatus = new battery();
        static bool CPUCore1WithDefaultValue = false;
        static OverClockModel GlobalOCModel = null;
        static EventLog inlog = null;
        /// <summary>
        /// Reports current performance as a percentage of base clock, which the handler scales by
        /// WMI MaxClockSpeed.
        /// </summary>
        static PerformanceCounter cpuCounterClock = new PerformanceCounter("Processor Information", "% Processor Performance", "_Total");
        // For Compatibility, from XTU 4.1.0.18 pop up: application wait xtu service
        static int _InitType = 0;
        // For Compatibility, WMI122, Bit: 23, support overclocking
        static int _WMI122Bit23 = 0;
        // For Compatibility, WMI16, Bit: 6
        static int _WMI16Bit6 = 0;
        // For Compatibility, BiosLoadDefault get wmi daemon
        static int _BiosLoadDefault = 0;
        // For Compatibility, Support BGW
        static int _CurrentPowerMode = 0;
        // For Compatibility, Chipset ID
        static int _CustomId = 0;
        static int _IsSupportXTU10 = 0;
        static string xtuServiceName = "XTU3SERVICE";
        static string errorMessagePath = @"C:\ComboKey\XTU.log";

        /// <summary>
        /// Gives at most three writes and two read-backs, each write followed by 100 ms. It returns
        /// the result of the latest Write_XTU call, not whether the value was confirmed, so a
        /// mismatch after the last write still returns that write's flag.
        /// </summary>
        static bool DoubleCheck(uint ID, decimal set_value, OverClockModel xtu)
        {
            bool flag = false;
            bool isOffsetModified = false;
            int index = 0;

            decimal readActiveValue = 0;

            // write set vlaue
            flag = xtu.Write_XTU(ID, set_value, out isOffsetModified);

            // wait 100 ms
            Thread.Sleep(100);

            do
            {
                // check set value
                readActiveValue = xtu.TuningControls.Find(x => x.Id == ID).ActiveValue;
                // The loop exits once index reaches 2, so only index 0 and 1 get here, and a match
                // returns at once.
                if (readActiveValue == set_value || index >= 2)
                {
                    return flag;
                }

                // write set vlaue
                flag = xtu.Write_XTU(ID, set_value, out isOffsetModified);
                Thread.Sleep(100);

                index++;
            } while (index < 2);

            // end

            return flag;
        }

        // 1秒頻率
        private static void ReadCPUDataPerSecond_Elapsed(object sender, ElapsedEventArgs e)
        {

            // 1.If UI close, timer stop 
            if (!CheckIfUIProcessExist()) { GetXTUPerSecond_Timer.Stop(); }

            // Kept across ticks so each Read_PerSecondInfo call refreshes the same model.
            if (xtuModel_PerSecond == null) { 
                xtuModel_PerSecond = new XTUModel(); 
            }

            // 2.read XTU Info
            xtuModel_PerSecond.Read_PerSecondInfo();

            // write DCHU Info

            // CPU Clock
            uint cpu_Clock = 0;

            // 取得CPU頻率
            double counter = cpuCounterClock.NextValue();
            // If WMI returns more than one processor, each pass overwrites cpu_Clock, so the last
            // one is written.
            using (ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("SELECT *, Name FROM Win32_Processor"))
            using (ManagementObjectCollection processors = searcher.Get())
            {
                foreach (ManagementObject Mo in processors)
                {
                    double MaxClockSpeed = Convert.ToDouble(Mo["MaxClockSpeed"]);
                    // For example, MaxClockSpeed 2300 MHz and counter 150 give 3450 MHz; the
                    // counter can go above 100 under turbo.
                    double currentClockSpeed_Db = MaxClockSpeed * counter / 100;
                    // The cast drops any fraction, so 3450.7 becomes 3450.
                    cpu_Clock = (uint)Convert.ToDecimal(currentClockSpeed_Db);
                    Mo.Dispose();
                }
            }

            // CPU Clock
            byte[] _cpu_Clock = BitConverter.GetBytes(cpu_Clock);
            // Length 4 matches the uint buffer from BitConverter.
            DCHU.WriteAppSettings((int)DCHUModel.Xmodel.EmGetB00D, (int)EmGetB00D.D_CPU_CLOCK, 4, _cpu_Clock);

            if(IsCoreVoltageReadable)
            {
                // Voltage
                double core_Voltage = Convert.ToDouble(xtuModel_PerSecond.Voltage_Per_Second);
                byte[] _core_Voltage = BitConverter.GetBytes(core_Voltage);
                // Written as an 8-byte double; WriteAverageVoltage fills the same slot in the same
                // format.
                DCHU.WriteAppSettings((int)DCHUModel.Xmodel.EmGetB00D, (int)EmGetB00D.D_CORE_VOLTAGE, 8, _core_Voltage);
            }
            else
            {
                WriteAverageVoltage();
            }

            // CPU Usage
            byte[] Cpu_Usage = BitConverter.GetBytes(xtuModel_PerSecond.CPU_Usage_Per_Second);
            // Passes a length of 1 for usage, while the clock and frequency pass 4 and voltage 8.
            DCHU.WriteAppSettings((int)DCHUModel.Xmodel.EmGetB00D, (int)EmGetB00D.D_CPU_USAGE, 1, Cpu_Usage);

            // Temperature
            byte[] Temperature = BitConverter.GetBytes(xtuModel_PerSecond.Temperature_Per_Second);
            DCHU.WriteAppSettings((int)DCHUModel.Xmodel.EmGetB00D, (int)EmGetB00D.D_CPU_TEMPERATURE, 1, Temperature);

            // Memory_Frequency_Per_Second
            byte[] MC_Frequency = BitConverter.GetBytes(xtuModel_PerSecond.Memory_Frequency_Per_Second);
            DCHU.WriteAppSettings((int)DCHUModel.Xmodel.EmGetB00D, (int)EmGetB00D.D_MC_FRENQUENCY, 4, MC_Frequency);

        }

        // if IsCoreVoltageReadable==false, use avaialble monitors to write fake voltage to enable offset tab
        static void WriteAverageVoltage()
        {

            // Accumulated as decimal and converted to double only for the final division.
            decimal sum_Voltage = 0;
            double divisor_Voltage = 0;

            // 6470
            for (uint id = 3000; id < 3010; id++)
            {
                // Only ids 3000 through 3009 that have a monitor count. Absent ones add nothing to
                // the sum or divisor.
                if (xtuModel_PerSecond.MonitorControls.Find(x => x.Id == id) != null)
                {
                    divisor_Voltage++;
                    sum_Voltage += Convert.ToDecimal(xtuModel_PerSecond.monitor.GetMonitorValue(id));
                }
            }

            // calculate average voltage

            double result = divisor_Voltage == 0 ? 0 : (double)sum_Voltage / divisor_Voltage;

            // Example: monitors at 1.10 and 1.20 give 2.30 / 2 = 1.15; with no monitors the result
            // is 0 rather than a division by zero.
            byte[] core_Voltage = BitConverter.GetBytes(result);

            DCHU.WriteAppSettings((int)DCHUModel.Xmodel.EmGetB00D, (int)EmGetB00D.D_CORE_VOLTAGE, 8, core_Voltage);

        }

        // check if CC UI process exsit
        static bool CheckIfUIProcessExist()
        {
            Process[] workers = Process.GetProcesses();
            foreach (Process worker in workers)
            {
                // Lower-casing makes the name match case-insensitive; the first match returns
                // true.
                if (worker.ProcessName.ToString().ToLower().Equals("cpuoc2.0") || worker.ProcessName.ToString().ToLower().Equals("cc40"))
                    return true;
            }

            return false;
        }

        // check if XTU service exist & start
        static void CheckXTUService()
        {
            // Created without a name; it is named only after the service is confirmed to be
            // installed, so the loop below never runs against an unnamed controller.
            ServiceController temp_service = new ServiceController();

            ServiceController[] services = ServiceController.GetServices();

            ServiceController srv = services.FirstOrDefault(s => s.ServiceName == xtuServiceName);

            if (srv != null)
            {
                temp_service.ServiceName = xtuServiceName;
            }
            else
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service not found");
                return;
            }

            // Counts passes; with the cap tested first, at most eleven passes handle a status
            // before the loop logs and leaves.
            int count = 0;

            while (!temp_service.Status.Equals(ServiceControllerStatus.Running))
            {
                // ServiceController caches Status, so Refresh is needed each pass to see changes
                // made by Start or by the system.
                temp_service.Refresh();


                if (count > 10)
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service not running, status=" + temp_service.Status.ToString() + ", tempCount=" + count);
                    break;
                }
                else if (temp_service.Status.Equals(ServiceControllerStatus.Running))
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service is running");
                    break;
                }
                else if (temp_service.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service is Stopped");
                    // After Start, three seconds pass before the next Refresh so the service can
                    // reach Running.
                    temp_service.Start();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Start XTU Service");
                    Thread.Sleep(3000);
                }
                else if (temp_service.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service is StopPending");
                    // Start throws InvalidOperationException while the service is still stopping;
                    // a later pass starts it once it has stopped.
                    try
                    {
                        temp_service.Start();
                        DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Start XTU Service");
                    }
                    catch (InvalidOperationException) { }
                    Thread.Sleep(3000);
                }
                else
                {
                    // Covers pending and paused states; it waits a second and checks again without
                    // starting anything.
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service is " + temp_service.Status.ToString());
                    temp_service.Refresh();
                    Thread.Sleep(1000);
                }

                count++;
            }

            // Logged on every exit from the loop, including when it gave up, so the log shows the
            // last status seen.
            DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service is " + temp_service.Status.ToString());
        }
    }
}
