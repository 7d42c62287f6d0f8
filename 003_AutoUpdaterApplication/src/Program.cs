/*
 * Updates an application in place, then restarts it. It waits, then copies each file from an
 * "ApplicationUpdate" folder under the system temp path into a target directory, deletes that
 * folder and starts the application. args[0] names the app relative to the updater's own
 * directory. args[1], if given, replaces the target directory, which otherwise is also the
 * updater's directory. Before each copy it kills processes that have the file loaded, and any
 * other exception ends the run, showing its message for five seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace AutoUpdaterApplication
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                string updateDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string myDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                string app = string.Empty;
                if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]))
                {
                    // If args[0] is missing, app stays empty, so Process.Start at the end throws
                    // and the outer catch reports it after files were already copied.
                    app = Path.Combine(myDir, args[0]);
                }

                if (args != null && args.Length > 1 && !string.IsNullOrEmpty(args[1]))
                {
                    updateDir = args[1];
                }

                var tempDir = Path.GetTempPath();
                tempDir = Path.Combine(tempDir, "ApplicationUpdate");

                Console.WriteLine("Updating Application...");
                Thread.Sleep(500);

                Console.WriteLine("Application: " + app);
                Console.WriteLine("Update Directory: " + updateDir);
                Console.WriteLine("Temp Directory: " + tempDir);

                // Let the main app exit
                Thread.Sleep(4000);

                // Copy all the files from the temp directory to our main directory
                var foundFiles = Directory.GetFiles(tempDir);
                // Only top-level files are copied, not subfolders, and a missing temp folder makes
                // GetFiles throw before anything is copied.
                foreach (var foundFile in foundFiles)
                {
                    var destFile = Path.Combine(updateDir, Path.GetFileName(foundFile));
                    Console.WriteLine("Copy File " + foundFile + " to destination: " + destFile);

                    //Kill file process
                    try
                    {
                        // Kill failures are swallowed so the copy is still tried; if the file
                        // stays locked, File.Copy throws and the whole run stops, leaving later
                        // files uncopied and the temp folder in place.
                        var processName = GetFileProcessName(foundFile);
                        if (!string.IsNullOrEmpty(processName))
                        {
                            Process[] processes = Process.GetProcessesByName(processName);
                            foreach (Process process in processes)
                            {
                                process.Kill();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //ignored
                    }

                    File.Copy(foundFile, destFile, true);
                }

                Console.WriteLine("Update completed!");
                Thread.Sleep(500);

                //Clean up
                Directory.Delete(tempDir, true);

                Console.WriteLine("Starting Application...");
                Thread.Sleep(1500);

                //Restart original application
                Process.Start(new ProcessStartInfo
                {
                    FileName = app
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Returns the name of the first running process that has a main window and a loaded module
        /// whose name exactly matches the file name (case-sensitive), or null if none matches.
        /// </summary>
        public static string GetFileProcessName(string filePath)
        {
            Process[] processes = Process.GetProcesses();
            var fileName = Path.GetFileName(filePath);
            foreach (Process process in processes)
            {
                if (process.MainWindowHandle != new IntPtr(0) && !process.HasExited)
                {
                    foreach (var x in process.Modules)
                    {
                        if (((ProcessModule)x).ModuleName == fileName)
                        {
                            return process.ProcessName;
                        }
                    }
                }
            }
            return null;
        }
    }
}
