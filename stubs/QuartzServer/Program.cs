// Stand-in for the Quartz scheduler server (a host program, not rebuilt): it starts a Quartz
// scheduler from this program's App.config, exports it over .NET remoting (tcp) so that
// FlawSynchronizer's remote proxy can store the flaw import job on it, and runs until it is ended.
namespace QuartzServer
{
    using System;
    using System.Threading;
    using Quartz;
    using Quartz.Impl;

    /// <summary>
    /// Starts the exported scheduler and keeps the process alive.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Main method.
        /// </summary>
        private static void Main()
        {
            IScheduler scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
            scheduler.Start().GetAwaiter().GetResult();
            Console.WriteLine("Quartz server " + scheduler.SchedulerName + " started; end it with Ctrl+C.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
