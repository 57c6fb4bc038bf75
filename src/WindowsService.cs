/*
 * Hosts the WebSocket server on port 19235 and the Web API on port 19236 as one Windows service,
 * starting and stopping both together. It also supplies the static Log used by the installer,
 * which appends lines to a fixed file.
 */
using LocalService.Service.WebApi;
using LocalService.Service.WebSocket;
using System;
using System.IO;
using System.ServiceProcess;

namespace LocalService.Service
{
    partial class WindowsService : ServiceBase
    {
        private WebSocketService service = null;
        private WebApiBootstrap webApi = null;
        public WindowsService()
        {
            InitializeComponent();
            service = new WebSocketService(19235);
            webApi = new WebApiBootstrap("19236");
        }

        protected override void OnStart(string[] args)
        {
            service.Start();
            webApi.Start();
            WindowsService.Log("Windows服务已启动");
        }

        protected override void OnStop()
        {
            service.Stop();
            webApi.Stop();
            WindowsService.Log("Windows服务已停止");
        }

        public static void Log(string msg)
        {
            // Append creates the file if it is absent, and each call opens and closes it, so no
            // handle stays open between entries.
            using (var fs = new FileStream(@"C:\MyServiceLog.txt", FileMode.Append))
            {
                using (StreamWriter w = new StreamWriter(fs))
                {
                    // The timestamp is written directly before the message, with no separator.
                    w.WriteLine(DateTime.Now.ToString() + msg);
                }
            }
        }
    }
}
