/*
 * Runs the service as a console program. It initializes logging, creates one MicroStorageService
 * and calls Start, then sleeps in one-minute steps forever so the process stays up. If Start
 * throws, the error is written in red to the console and Start is called again on the same
 * instance.
 */
using System;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Core.Logging;

namespace LANRERO.Runtime.Simulator
{
    class Program
    {
        static void Main(string[] args)
        {

            Log.Initialize("Runtime Simulator");
            log4net.Config.XmlConfigurator.Configure();

            var MicroStorageService = new MicroStorageService();

            while (true)
            {
                try
                {
                    MicroStorageService.Start(args);
                    while (true)
                    {
                        System.Threading.Thread.Sleep(60000);
                    }
                }
                catch (Exception exc)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.Write("Service exception " + exc.Message + "\n" + exc.StackTrace);
                }
            }
        }
    }
}
