using System.ServiceProcess;

namespace SMART.AlertsService
{
    /// <summary>
    /// Entry point that hands the single service instance to the Windows Service Control Manager.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new Service1()
            };
            // Blocks until the service stops; it is meant to be started by the service host, not
            // run directly.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
