using System;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

namespace Examples
{
    /// <summary>
    /// 005: arguments are the app-settings common data folder, the plug-in's common data folder and
    /// its local data folder; reads "application TAB window title" lines and prints each document.
    /// </summary>
    public static class Example005
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Examples.exe 005 APP_SETTINGS_COMMON_DIR PLUGIN_COMMON_DIR PLUGIN_LOCAL_DIR < lines");
                return 2;
            }
            // The host hands plug-ins full paths; the rules-file watcher compares against them.
            args = args.Select(Path.GetFullPath).ToArray();
            var container = new ServiceContainer();
            container.RegisterInstance<IGlobalAppSettingsSnapshot>(new AppSettingsSnapshot(args[0]));
            container.RegisterInstance(new PluginContext { CommonDataDirectoryPath = args[1], DataDirectoryPath = args[2] });
            using (container.Build<PluginRegistrator>())
            {
                var retriever = container.GetInstance<IDocumentRetreiver>();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var parts = line.Split(new[] { '\t' }, 2);
                    var document = retriever.GetDocument(new ApplicationInfo { Key = parts[0], Title = parts.Length > 1 ? parts[1] : "" });
                    Console.WriteLine(document == null
                        ? "no rule matched"
                        : $"name: {document.ProductionName} | path: {document.ProductionPath} | type: {document.Type}");
                }
            }
            return 0;
        }
    }
}
