using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class ChromeApplicationStatusProvider : IApplicationStatusProvider
    {
        #region IApplicationStatusProvider Members
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            return
                DocumentSocketServer.IsPrivate(process.ProcessName)
                ? ApplicationStatus.Inactive
                : ApplicationStatus.Active;
        }
        #endregion IApplicationStatusProvider Members
    }
}
