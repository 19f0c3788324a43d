/*
 * Runs a WinPE startup sequence. It launches wpeinit on a background task without waiting for it
 * to finish, then sleeps for an optional number of milliseconds read from the "wait" app setting.
 * Next it runs OsdHandler with the WinPE execution context and blocks until it exits. Finally it
 * calls wpeutil to shut down or reboot, depending on OsdHandler's exit code. A process that fails
 * to start is only reported on the console, and the sequence goes on.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Velvenor.NetCim6.OsdHandler
{
    internal class Program
    {
        /// <summary>
        /// Only this exact OsdHandler exit code selects shutdown; every other code reboots.
        /// </summary>
        private const int ExitCodeShutdown = 100000;

        /// <summary>
        /// Main entrypoint.
        /// </summary>
        /// <param name="args">Parameters passed on the command line.</param>
        private static void Main(string[] args)
        {
            // Start Wpeinit in parallel
            var wpeinitTask = new Task(() =>
            {
                var startInfo = new ProcessStartInfo("wpeinit.exe")
                {
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };

                // Disposing the Process object right after Start does not wait for wpeinit, so
                // this task ends once wpeinit has been launched, not when it completes.
                using (var process = new Process())
                {
                    process.StartInfo = startInfo;
                    try
                    {
                        Console.WriteLine("{0} - Starting wpeinit.", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        process.Start();
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Error starting wpeinit.");
                    }
                }
            });


            var osdHandlerTask = new Task<int>(() =>
            {
                // Start the OSDHandler application
                var startInfo = new ProcessStartInfo(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\netCIM\Bin\OsdHandler\OsdHandler.exe"), "/ExecContext:WinPE");

                // Stays 0 if OsdHandler cannot be started, so a failed launch leads to a reboot.
                int exitCode = 0;
                using (var process = new Process())
                {
                    process.StartInfo = startInfo;
                    try
                    {
                        Console.WriteLine("{0} - Starting netCIM OSDHandler.", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        process.Start();
                        process.WaitForExit();
                        exitCode = process.ExitCode;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error starting netCIM OSDHandler.");
                        Console.WriteLine("Error: {0}. Exception: {1}.", ex.Message, ex.GetType());
                    }
                }
                return exitCode;
            });


            // This task is never awaited, so OsdHandler can start while wpeinit is still running;
            // the optional sleep is the only delay between them.
            wpeinitTask.Start();

            // Check app.config if we should wait before launching the OSDHandler
            var waitStr = default(string);
            var wait = 0;

            try
            {
                // The value is used as milliseconds by Thread.Sleep below.
                waitStr = ConfigurationManager.AppSettings["wait"];
            }
            catch (ConfigurationErrorsException cex)
            {
                Console.WriteLine("Error reading configuration setting 'wait'.");
                Console.WriteLine("Error: {0}. Exception: {1}.", cex.Message, cex.GetType());
            }

            if (!string.IsNullOrEmpty(waitStr))
            {
                // TryParse sets wait to 0 on failure. For example, "5000" sleeps 5 seconds, while
                // "5s" parses to 0 and skips the sleep; negative values are skipped by the check
                // below.
                int.TryParse(waitStr, out wait);
            }

            if (wait > 0)
            {
                // Await to let wpeinit hopefully complete drivers and services
                Thread.Sleep(wait);
            }

            // Launch OSDHandler
            osdHandlerTask.Start();
            // Blocks the main thread until OsdHandler exits, so its exit code is available before
            // the wpeutil command is chosen.
            osdHandlerTask.Wait();

            var osdUtilCommand = "reboot";
            // For example, an exit code of 100000 runs "wpeutil shutdown", and 0 or 1 runs
            // "wpeutil reboot".
            if (osdHandlerTask.Result == ExitCodeShutdown)
            {
                osdUtilCommand = "shutdown";
            }

            // Start wpeutil reboot or shutdown
            var osdUtilStartInfo = new ProcessStartInfo("wpeutil.exe", osdUtilCommand)
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            using (var process = new Process())
            {
                process.StartInfo = osdUtilStartInfo;
                try
                {
                    Console.WriteLine("{0} - Starting wpeutil.", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    process.Start();
                    // Main waits here for wpeutil to finish before returning.
                    process.WaitForExit();
                }
                catch (Exception)
                {
                    Console.WriteLine("Error starting wpeutil.");
                }
            }
        }
    }
}
