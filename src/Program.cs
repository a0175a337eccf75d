/*
 * Waits on the OutLog event log until an entry signals success or failure, then exits. Main
 * registers the source, hooks the EntryWritten handler and polls a static flag that the handler
 * sets. A failure entry first restarts the PowerBiosServer service.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.ServiceProcess;
namespace rerun
{
    class Program
    {
        static EventLog outlog = new EventLog();
        static bool w_arg0_OK = false;
        static void Main(string[] args)
        {
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";
            // Without this, EntryWritten is never raised and the loop below never ends.
            outlog.EnableRaisingEvents = true;
            // Registers the source under OutLog when it is missing.
            if (!EventLog.SourceExists(outlog.Source))
            {
                EventLog.CreateEventSource(outlog.Source, outlog.Log);
            }
            outlog.EntryWritten += new EntryWrittenEventHandler(outlog_EntryWritten);

            // Polls about once per millisecond until the handler sets the flag.
            while (w_arg0_OK == false)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(1);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            };

            outlog.Close();
            outlog.Dispose();
        }

        private static void outlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            // The success marker is checked first, so an entry containing both markers ends the
            // program without a restart.
            if(e.Entry.Message.Contains("s^w_arg0"))
            {
                w_arg0_OK = true;
                return;
            }
            if (e.Entry.Message.Contains("arg0_fail"))
            {
                try
                {
                    System.ServiceProcess.ServiceController sc = new ServiceController();
                    sc.ServiceName = "PowerBiosServer";
                    // An already stopped service is only started. If stopping takes over 30
                    // seconds, WaitForStatus throws and the catch sets exit code 1.
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30)); // Wait for the stop process to complete
                    }
                    sc.Refresh();
                    sc.Start();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    Environment.ExitCode = 1;
                }
                // Set even when the restart throws, after reporting it; a
                // failure report always ends the program.
                w_arg0_OK = true;
            }

        }

    }
}
