using System;
using System.Reflection;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;

namespace Examples
{
    /// <summary>
    /// 006: starts the plug-in, prints the port its server took, then for each process name read
    /// from standard input prints the browser's document and the application status.
    /// </summary>
    public static class Example006
    {
        public static int Run(string[] args)
        {
            var container = new ServiceContainer();
            container.Build<PluginRegistrator>();
            var retriever = container.GetInstance<IDocumentRetreiver>();
            var statusProvider = container.GetInstance<IApplicationStatusProvider>();
            var server = Field(Field(retriever, "_documentSocketServer"), "_server");
            Console.WriteLine("port: " + (server == null ? "none" : server.GetType().GetProperty("Port").GetValue(server)));
            string processName;
            while ((processName = Console.ReadLine()) != null)
            {
                var document = retriever.GetDocument(new ApplicationInfo { ProcessName = processName });
                var status = statusProvider.GetApplicationStatus(new ActiveProcess { ProcessName = processName }, IntPtr.Zero);
                Console.WriteLine(document == null
                    ? $"{processName}: no document | status: {status}"
                    : $"{processName}: group: {document.DocumentGroupName} | name: {document.DocumentName} | type: {document.DocumentType} | title: {document.Title} | status: {status}");
            }
            return 0;
        }

        // The plug-in keeps its server private; the port is read from it for this printout only.
        private static object Field(object owner, string name) =>
            owner?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }
}
