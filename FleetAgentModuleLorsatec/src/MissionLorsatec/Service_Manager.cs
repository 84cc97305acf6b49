using System;
using System.ServiceProcess;

namespace MissionLorsatec
{
    /// <summary>
    /// state, start, stop and startup type of Windows services
    /// </summary>
    public class Service_Manager
    {
        /// <summary>
        /// Values from 1 to 7 equal the ServiceControllerStatus numbers, so the cast below maps
        /// them directly. NotFound is the added 0.
        /// </summary>
        public enum ServiceState
        {
            NotFound = 0,
            Stopped = 1,
            StartPending = 2,
            StopPending = 3,
            Running = 4,
            ContinuePending = 5,
            PausePending = 6,
            Paused = 7
        }

        /// <summary>
        /// the Start value Windows keeps for a service
        /// </summary>
        public enum ServiceStartup
        {
            Unknown = -1,
            Boot = 0,
            System = 1,
            Automatic = 2,
            Manual = 3,
            Disabled = 4
        }

        protected static TimeSpan waitTime = TimeSpan.FromSeconds(30);

        protected _Registry serviceKey(string service)
        {
            return new _Registry("HKEY_LOCAL_MACHINE", @"SYSTEM\CurrentControlSet\Services\" + service);
        }

        public ServiceState getServiceState(string service)
        {
            try
            {
                using (ServiceController controller = new ServiceController(service))
                {
                    // ServiceController reports a missing service when Status is read, by throwing
                    // InvalidOperationException.
                    return (ServiceState)(int)controller.Status;
                }
            }
            catch (InvalidOperationException)
            {
                return ServiceState.NotFound;
            }
        }

        public ServiceStartup getServiceStartup(string service)
        {
            // -1, the default passed, comes back as Unknown.
            return (ServiceStartup)serviceKey(service).ReadW("Start", -1);
        }

        public bool configureServiceStartup(string service, ServiceStartup startup)
        {
            return serviceKey(service).WriteW("Start", (int)startup);
        }

        public bool stopServiceRetries(string service, uint retries)
        {
            return changeState(service, retries, ServiceControllerStatus.Stopped);
        }

        public bool startServiceRetries(string service, uint retries)
        {
            return changeState(service, retries, ServiceControllerStatus.Running);
        }

        public bool restartService(string service, uint retries)
        {
            // The start is attempted only after the stop succeeded. Each phase gets its own
            // retries.
            return stopServiceRetries(service, retries) && startServiceRetries(service, retries);
        }

        protected bool changeState(string service, uint retries, ServiceControllerStatus wanted)
        {
            // This makes retries + 1 attempts, so 0 still tries once.
            for (uint attempt = 0; attempt <= retries; attempt++)
            {
                try
                {
                    using (ServiceController controller = new ServiceController(service))
                    {
                        if (controller.Status != wanted)
                        {
                            if (wanted == ServiceControllerStatus.Running)
                                controller.Start();
                            else
                                controller.Stop();
                            // If the state is not reached within 30 s, WaitForStatus throws, and
                            // that attempt counts as failed.
                            controller.WaitForStatus(wanted, waitTime);
                        }
                        // This also returns true when the service was already in the wanted state.
                        return true;
                    }
                }
                catch (Exception)
                {
                    // try again
                }
            }
            return false;
        }
    }
}
