/*
 * Runs WindowsService as the process's Windows service through ServiceBase.Run.
 */
using System.ServiceProcess;

namespace LocalService.Service
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new WindowsService());
        }
    }
}
