using System.ServiceProcess;

namespace SCM_Service
{
    static class Program
    {
        /// <summary>
        /// Started by the service host, which then calls the service's OnStart.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new SCMService() });
        }
    }
}
