/*
 * Handles the background program's startup checks and the commands it receives through the Windows
 * event log. CheckPlatformCompatibility runs the tuning SDK's checks. On failure it writes the
 * issue list to a file and two status bytes into DCHU settings area 6, then ends the process. The
 * XTU service helpers find the service, wait for it to run or restart it, and
 * CheckIfXTUServiceIsOK restarts it while the tuning model lacks control 29. InitialEventLog must
 * run before any command can arrive: it subscribes inlog_EntryWritten, which picks a command from
 * each new entry's text and either starts or stops the per-second timer or applies settings to
 * XTU.
 */
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.ServiceInfo;
using Intel.Overclocking.SDK.Tuning;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ConsoleCPUOC_Background
{
    partial class Program
    {
        /// <summary>
        /// Stores the check result inverted, as one byte at 0xFA of settings area 6: a passing
        /// check writes 0 and a failing one writes 1.
        /// </summary>
        static void SetPlatformCompatibilityCheck(bool checkResult)
        {
            byte[] _platformCompatibilityCheck = new byte[1] { 0 };
            if (checkResult)
                _platformCompatibilityCheck[0] = 0;
            else
                _platformCompatibilityCheck[0] = 1;
            DCHU.WriteAppSettings(0x6, 0xFA, 1, _platformCompatibilityCheck);
        }
        /// <summary>
        /// Uses the same inverted encoding at 0xFB: locking writes 0 and unlocking writes 1.
        /// CheckPlatformCompatibility unlocks just before it ends the process on a failed check.
        /// </summary>
        static void SetLockForWaitingCC30_BG(bool _isLock)
        {
            byte[] _lockR5 = new byte[1] { 0 };
            if (_isLock)
                _lockR5[0] = 0;
            else
                _lockR5[0] = 1;
            DCHU.WriteAppSettings(0x6, 0xFB, 1, _lockR5);
        }

        /// <summary>
        /// 這被要求要重起服務。只是目前不知道什麼原因。
        /// </summary>
        private static void CheckIfXTUServiceIsOK()
        {
            var XTUModel = new CPUOC_Background.Model.XTUModel();

            // trytime counts restarts. The first and second misses of control 29 each restart the
            // service, and the third miss returns. So there are at most two restarts, and the
            // method returns the same way whether or not 29 was found.
            int trytime = 0;
            while (true)
            {
                if (XTUModel.TuningControls.Find(x => x.Id == 29) == null)
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, ID 29 not found, re-XTU");
                    if (trytime > 1) return;
                    RestartXTUService2();
                    trytime++;
                    Thread.Sleep(1000);
                    // The result is not used; the call only waits, up to about eleven seconds, for
                    // the service to report Running before the model is reset and checked again.
                    IsXTUServiceRunning();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Model reset");
                    XTUModel.Reset();
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Runs sc.exe stop and then sc.exe start on xtu3service, waiting for each process to exit
        /// with a one-second pause between them. Exit codes are not read.
        /// </summary>
        private static void RestartXTUService2()
        {
            DebugLog.WriteDbgLog2Outlog("CPUOC_BG, restart xtu srv");
            Process proc = new Process();
            proc.StartInfo.FileName = @"C:\Windows\System32\sc.exe";
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.Arguments = "stop xtu3service";
            proc.Start();
            proc.WaitForExit();
            proc.Dispose();
            Thread.Sleep(1000);
            proc = new Process();
            proc.StartInfo.FileName = @"C:\Windows\System32\sc.exe";
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.Arguments = "start xtu3service";
            proc.Start();
            proc.WaitForExit();
            proc.Dispose();
            return;
        }

        /// <summary>
        /// 檢查服務是否存在且正在執行。
        /// </summary>
        private static bool IsXTUServiceRunning ()
        {
            ServiceController[] services = ServiceController.GetServices();
            ServiceController service = services.FirstOrDefault(s => s.ServiceName == xtuServiceName);

            //先以是否存在來判斷
            if (service == null)
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service not found");
                return false;
            }

            ServiceController controller = new ServiceController();
            controller.ServiceName = xtuServiceName;

            //再以是否執行來判斷
            int times = 0;
            // Status is cached until Refresh, so the first test uses the value read on first
            // access. Each later pass refreshes and then sleeps one second. times runs from 0 to
            // 10 across eleven waits, and the check with times at 11 gives up, so a service that
            // never starts costs about eleven seconds.
            while (controller.Status != ServiceControllerStatus.Running)
            {
                if (times > 10)
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service not running, status=" + controller.Status.ToString());
                    return false;
                }
                controller.Refresh();
                Thread.Sleep(1000);
                times += 1;
            }

            return true;
        }

        /// <summary>
        /// 若服務可停止 => 重起服務
        /// 若服務不可停止 => 已停止則開啟,否則只記錄狀態
        /// </summary>
        private static void RestartXTUService()
        {
            try
            {
                bool autorestart = false;
                ServiceController[] services = ServiceController.GetServices();
                ServiceController service = services.FirstOrDefault(s => s.ServiceName == xtuServiceName);

                //先以是否存在來判斷
                if (service == null)
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU Service not found");
                    return;
                }

                ServiceController controller = new ServiceController();
                controller.ServiceName = xtuServiceName;
                //再以是否具有Restart功能來判斷
                if (controller.CanStop)  // can restart
                {
                    // For a stoppable service the method requests a stop, polls until Stopped,
                    // starts the service, then polls until Running. Both loops refresh without
                    // sleeping and have no limit, so a service that stays pending keeps this
                    // thread spinning.
                    controller.Stop();
                    Thread.Sleep(500);
                    // This loop ends only through the break after Start, once a Refresh reads
                    // Stopped.
                    while (controller.Status != ServiceControllerStatus.Stopped)
                    {
                        controller.Refresh();
                        if (controller.Status == ServiceControllerStatus.Stopped)
                        {
                            controller.Start();
                            autorestart = true;
                            Thread.Sleep(500);
                            break;
                        }
                    }

                    // autorestart is set only by the Start above, so this wait is skipped if the
                    // service was never restarted.
                    while (autorestart && controller.Status != ServiceControllerStatus.Running)
                    {
                        controller.Refresh();
                        if (controller.Status == ServiceControllerStatus.Running)
                        {
                            break;
                        }
                    }
                }
                else  //不可停止Restart
                {
                    // A service that cannot stop is started only if it is already Stopped; any
                    // other state, such as a pending one, is just logged.
                    if (controller.Status == ServiceControllerStatus.Stopped)
                        controller.Start();
                    else
                    {
                        DebugLog.WriteDbgLog2Outlog("CPUOC_BG, XTU status= " + controller.Status.ToString());
                    }
                }

            }
            catch (Exception exc)
            {
                // Any exception from the service calls, such as a failed Start, is logged, and the
                // method then returns normally.
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, exp=" + exc.Message);
            }
        }

        /// <summary>
        /// Returns true when the platform passes, or when initialization fails but the
        /// compatibility check passes. On a compatibility failure it ends the process through
        /// Environment.Exit instead of returning to the caller. Any exception gives false.
        /// </summary>
        static bool CheckPlatformCompatibility()
        {
            //若為IPF則這邊又讓ControlCenter再檢查一遍 //此功能在ControlCenter那邊不重要
            try
            {
                //* 初始化6
                SetPlatformCompatibilityCheck(true);
                // The flag was set to passing just before this, so a failure stored by an earlier
                // run is cleared; only the failure path below sets it again.
                IntelOverclockingLibrary oFreq = new IntelOverclockingLibrary();

                //initialize areas
                if (!oFreq.InitializeCheck())
                {
                    Console.WriteLine("Initialization failed");
                    IServiceInfoLibrary myInfo = oFreq.SystemInfoLib;

                    // The compatibility check runs only after initialization fails. A failure for
                    // another reason falls through to return true.
                    if (!oFreq.PlatformCompatibilityCheck())
                    {
                        string msg = "Unable to start CPU Overclocking Application because an incompatible OS feature is enable:\r\n";
                        msg += String.Join(", ", myInfo.ListPlatformCompatibilityIssues().ToArray());
                        DebugLog.WriteDbgLog2Outlog("CPUOC_BG, " + msg);

                        // The message file is replaced with this run's text: the heading line
                        // followed by the issues joined with commas.
                        if (File.Exists(errorMessagePath))
                        {
                            File.Delete(errorMessagePath);
                        }
                        //寫log到file //UI會讀取
                        File.WriteAllText(errorMessagePath, msg);

                        // Both bytes must be written before Exit, since nothing after it runs: 1
                        // at 0xFA records the failure and 1 at 0xFB unlocks.
                        SetPlatformCompatibilityCheck(false);
                        SetLockForWaitingCC30_BG(false);

                        Environment.Exit(Environment.ExitCode);

                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                DebugLog.WriteDbgLog2Outlog("CPUOC_BG, CheckPlatformCompatibility exp=" + exc.Message);
                return false;
            }

            return true;
        }

        private static void CheckUnderVoltingController()
        {
            IsControlCenterControlCPUUnderVolting = dchuModel.CheckUnderVoltingController();
            DebugLog.WriteDbgLog2Outlog("CPUOC_BG, IsControlCenterControlCPUUnderVolting=" + IsControlCenterControlCPUUnderVolting.ToString());
        }

        /// <summary>
        /// 處理DCHU Request
        /// </summary>
        private static void InitialEventLog()
        {
            //https://www.codeproject.com/articles/7393/using-the-system-diagnostics-namespace          
            inlog = new EventLog();
            // Source and Log bind this object to the log that commands are written to. That log's
            // new entries are what inlog_EntryWritten receives.
            try
            {
                inlog.Source = "PowerBiosServerSource";
                inlog.Log = "PowerBiosServerLog";
            }
            catch (Exception exc)
            {
                inlog.WriteEntry(exc.Message);
            }

            inlog.EntryWritten += new EntryWrittenEventHandler(inlog_EntryWritten);
            // From here EntryWritten is raised for each entry added to the log; the handler was
            // attached on the line before.
            inlog.EnableRaisingEvents = true;
        }

        /// <summary>
        /// inLog的Event
        /// </summary>
        private static void inlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            // Lowering the case lets commands match in any case. For example, an entry
            // "CPUOC_BG_10A" becomes "cpuoc_bg_10a", which passes the prefix test and reaches the
            // "10a" branch.
            string _msg = e.Entry.Message.ToLower();
            // Entries without the prefix are ignored, even one that contains a code such as "104".
            if (_msg.Contains("cpuoc_bg_"))
            {
                // Codes are matched as substrings in this order, so the first one found anywhere
                // in the text wins: "cpuoc_bg_105 after 104" runs the 104 branch.
                if (_msg.Contains("104")) //Start
                {
                    // GetBytes gives four bytes, and the length passed is 1; on little-endian
                    // hardware the first byte is 1. Byte 0xFE of area 6 thus holds 1 while
                    // per-second updates run and 0 after a 105.
                    byte[] enabled = BitConverter.GetBytes(1);
                    DCHU.WriteAppSettings(0x6, 0xFE, 1, enabled);

                    // Removing the handler before adding it keeps a single subscription when 104
                    // arrives more than once. Removing a handler that is not attached does
                    // nothing.
                    GetXTUPerSecond_Timer.Elapsed -= new ElapsedEventHandler(ReadCPUDataPerSecond_Elapsed);
                    GetXTUPerSecond_Timer.Elapsed += new ElapsedEventHandler(ReadCPUDataPerSecond_Elapsed);
                    // Elapsed fires every 1000 ms and calls ReadCPUDataPerSecond_Elapsed until a
                    // 105 stops the timer.
                    GetXTUPerSecond_Timer.Interval = 1000;
                    GetXTUPerSecond_Timer.Start();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, OC Info Update Per Secnod Start.");
                }
                else if (_msg.Contains("105")) //Stop
                {
                    byte[] enabled = BitConverter.GetBytes(0);
                    DCHU.WriteAppSettings(0x6, 0xFE, 1, enabled);

                    // A 105 with no earlier 104 finds the timer stopped, so it only writes 0 and
                    // logs.
                    if (GetXTUPerSecond_Timer != null && GetXTUPerSecond_Timer.Enabled)
                    {
                        GetXTUPerSecond_Timer.Stop();
                    }
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, OC Info Update Per Secnod Stop.");
                }
                else if (_msg.Contains("106")) //Set all from GUI to XTU.
                {

                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Set OC Info to XTU.");
                    SetToXTU();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, 106 Done.");
                }
                else if (_msg.Contains("107")) //Reset all from PowerMode to XTU.
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Reset OC Info to XTU.");
                    // 107 and 10a read the power mode at the moment the command arrives and pass
                    // it on.
                    ResetXTUInfo(dchuModel.GetCurrentPowerMode());
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, 107 Done.");
                }
                else if (_msg.Contains("108")) //Set all to XTU from Fn - F10
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Set OC Info to XTU From FnKey.");
                    // 106 and 108 both run SetToXTU; only their log lines differ.
                    SetToXTU();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, 108 Done.");
                }
                else if (_msg.Contains("10a")) //Bios Load default
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, BIOS Load Default.");
                    LoadDefault(dchuModel.GetCurrentPowerMode());
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, 10a Done.");
                }
                else if (_msg.Contains("10b")) // Change the default value from BIOS.
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Set CPUOC Core Ratio Default Offset To Insyde Buffer.");
                    SetRatioDefaultOffset();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, 10b Done.");
                }
                else if (_msg.Contains("10c"))
                {
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, Set Core Ratio, Icc Max, Voltage Default Value.");
                    SetDefaultRatioVRVoltageToXTU();
                    DebugLog.WriteDbgLog2Outlog("CPUOC_BG, 10c Done.");
                }
                else
                {
                    // The logged text is the lowered message, e.g. "cpuoc_bg_999" for an unknown
                    // code.
                    DebugLog.WriteDbgLog2Outlog("cpuoc_bg, inLog Error, log=" + _msg);
                }
            }
        }
    }
}
