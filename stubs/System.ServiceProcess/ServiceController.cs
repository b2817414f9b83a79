// Stands in for Windows' System.ServiceProcess.ServiceController: only the "Spooler" service exists,
// and its status is the "service|STATUS" line of the simulated machine's spooler.txt.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public class ServiceController : ComponentModel.Component
    {
        public string ServiceName { get; set; }

        public string MachineName { get; set; } = ".";

        /// <summary>
        /// Read from the machine on every get; no service line reads as Stopped.
        /// </summary>
        public ServiceControllerStatus Status
        {
            // System.ServiceProcess keeps the status it last read until Refresh is called; this
            // getter never caches, so WaitForStatus sees file edits with no Refresh.
            get
            {
                string line = Lines().Find(l => l.StartsWith("service|"));
                if (line == null)
                    return ServiceControllerStatus.Stopped;
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), line.Substring("service|".Length));
            }
        }

        /// <summary>
        /// Stop and Start write the final status at once, where a real service passes through
        /// StopPending or StartPending and the call returns before it settles.
        /// </summary>
        public void Stop()
        {
            SetStatus(ServiceControllerStatus.Stopped);
        }

        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed > timeout)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            List<string> lines = Lines();
            int i = lines.FindIndex(l => l.StartsWith("service|"));
            if (i < 0)
                lines.Insert(0, "service|" + status);
            else
                lines[i] = "service|" + status;
            File.WriteAllLines(SpoolerPath, lines);
        }

        /// <summary>
        /// spooler.txt's lines (a missing file is empty), for the one service there is.
        /// </summary>
        private List<string> Lines()
        {
            if (!string.Equals(ServiceName, "Spooler", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '" + MachineName + "'.");
            return File.Exists(SpoolerPath) ? new List<string>(File.ReadAllLines(SpoolerPath)) : new List<string>();
        }

        private static string SpoolerPath
        {
            get
            {
                string machine = Environment.GetEnvironmentVariable("DRIVERWIZARD_MACHINE");
                if (string.IsNullOrEmpty(machine))
                    machine = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".driverwizard", "machine");
                return Path.Combine(machine, "spooler.txt");
            }
        }
    }
}
