/*
 * Handles install and uninstall for the Windows service whose installers are built in
 * InitializeComponent (a LocalSystem account and automatic start). Before install, any existing
 * service with the same name is stopped and then deleted by running sc through a hidden cmd.exe,
 * so the new registration can take its place. After install the service is started, and before
 * uninstall a running service is stopped. Each hook catches its exceptions and appends only the
 * message to the shared log file through WindowsService.Log, so errors in these steps do not
 * propagate from the hooks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace LocalService.Service
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            try
            {
                // Checks the installed services for an exact name match, and only a match leads to
                // the stop-and-delete path.
                if (ServiceController.GetServices().Count(it => it.ServiceName == serviceInstaller1.ServiceName) > 0)
                {
                    var service = new ServiceController(serviceInstaller1.ServiceName);
                    if (service != null)
                    {
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            service.Stop();
                            // Waits with no timeout, so the delete below only runs once the
                            // service has reached Stopped.
                            service.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                        service.Close();

                        // Starts cmd.exe with no window and with redirected input, so a command
                        // can be written to it rather than passed as arguments.
                        var serviceProc = new Process
                        {
                            StartInfo =
                            {
                                FileName = "cmd.exe",
                                UseShellExecute = false,
                                RedirectStandardInput = true,
                                RedirectStandardOutput = true,
                                RedirectStandardError = true,
                                CreateNoWindow = true
                            }
                        };
                        serviceProc.Start();
                        // Removes the existing registration under the same name the installer is
                        // about to register.
                        serviceProc.StandardInput.WriteLine(string.Format("sc delete {0}", serviceInstaller1.ServiceName));
                        serviceProc.StandardInput.AutoFlush = true;
                        // Waits at most 2000 ms for cmd.exe to exit before releasing the handle,
                        // and the install continues either way.
                        serviceProc.WaitForExit(2000);
                        serviceProc.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                WindowsService.Log(ex.Message);
            }

        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            try
            {
                var service = new ServiceController(serviceInstaller1.ServiceName);
                if (service != null)
                {
                    // Starts the service as soon as it is installed, because the Automatic start
                    // type only takes effect at the next boot.
                    service.Start();
                }

            }
            catch (Exception ex)
            {
                WindowsService.Log(ex.Message);
            }
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            try
            {
                var service = new ServiceController(serviceInstaller1.ServiceName);
                if (service != null && service.Status == ServiceControllerStatus.Running)
                {
                    // Requests the stop without waiting for the Stopped status.
                    service.Stop();
                }
            }
            catch (Exception ex)
            {
                WindowsService.Log(ex.Message);
            }
        }
    }
}
