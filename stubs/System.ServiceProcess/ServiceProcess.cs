// Stand-in for System.ServiceProcess and the Windows service control manager, which Mono cannot
// run: only the members this service and its installer use. ServiceBase.Run starts the services
// in this process and waits until all have stopped. A service is start-pending while its OnStart
// runs, and refuses a stop then; one whose OnStart throws is stopped, and with AutoLog the
// exception goes to the event log. A line or the end of standard input stops
// those still running, and then Run ends the process, as Windows ends a service process whose
// services have all stopped. It ends it through libc's exit: returning would leave the process
// to the foreground threads of Mono's RabbitMQ message queue connections, and Environment.Exit
// can deadlock in Mono's shutdown, finalizing a running timer.
// ServiceController sees and stops only the services that Run started here.
// ServiceInstaller adds its service to the stand-in's list of installed services,
// InstalledServices.txt in the current folder, one name a line.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public enum ServiceAccount
    {
        LocalSystem = 2
    }

    public class ServiceBase : Component
    {
        /// <summary>The services that Run started in this process; also the lock for their status.</summary>
        internal static readonly List<ServiceBase> started = new List<ServiceBase>();

        internal ServiceControllerStatus status = ServiceControllerStatus.Stopped;

        public string ServiceName { get; set; }

        public bool AutoLog { get; set; } = true;

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        public static void Run(ServiceBase[] services)
        {
            foreach (ServiceBase service in services)
            {
                lock (started)
                {
                    service.status = ServiceControllerStatus.StartPending;
                    started.Add(service);
                }
                ServiceControllerStatus status = ServiceControllerStatus.Running;
                try
                {
                    service.OnStart(new string[0]);
                }
                catch (Exception e)
                {
                    status = ServiceControllerStatus.Stopped;
                    if (service.AutoLog) EventLog.WriteEntry(service.ServiceName, "Service cannot be started. " + e, EventLogEntryType.Error);
                }
                lock (started) service.status = status;
            }

            Thread input = new Thread(() =>
            {
                Console.In.ReadLine();
                foreach (ServiceBase service in services) service.Stop();
            });
            input.IsBackground = true;
            input.Start();

            lock (started)
                while (Array.Exists(services, service => service.status != ServiceControllerStatus.Stopped))
                    Monitor.Wait(started);
            exit(0);
        }

        [DllImport("libc")]
        private static extern void exit(int status);

        /// <summary>Runs OnStop once for a running service; false when it was not running.</summary>
        internal bool Stop()
        {
            lock (started)
            {
                if (status != ServiceControllerStatus.Running) return false;
                status = ServiceControllerStatus.StopPending;
            }
            OnStop();
            lock (started)
            {
                status = ServiceControllerStatus.Stopped;
                Monitor.PulseAll(started);
            }
            return true;
        }
    }

    public class ServiceController : Component
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; set; }

        public bool CanStop
        {
            get { return Status == ServiceControllerStatus.Running; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                lock (ServiceBase.started)
                {
                    ServiceBase service = Find();
                    return service == null ? ServiceControllerStatus.Stopped : service.status;
                }
            }
        }

        public void Stop()
        {
            ServiceBase service;
            lock (ServiceBase.started) service = Find();
            if (service == null || !service.Stop())
                throw new InvalidOperationException(string.Format("Service {0} is not running.", ServiceName));
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            lock (ServiceBase.started)
                while (Status != desiredStatus)
                    if (!Monitor.Wait(ServiceBase.started, timeout))
                        throw new TimeoutException(string.Format("Service {0} did not reach {1}.", ServiceName, desiredStatus));
        }

        private ServiceBase Find()
        {
            return ServiceBase.started.FindLast(service => service.ServiceName == ServiceName);
        }
    }

    public class ServiceInstaller : Installer
    {
        public string ServiceName { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            File.AppendAllText("InstalledServices.txt", ServiceName + Environment.NewLine);
            Context.LogMessage(string.Format("Service {0} has been successfully installed.", ServiceName));
        }
    }

    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
