/*
 * Builds PluginRegistrator in a fresh container, resolves what it registered as
 * IDocumentRetreiver, and asks it for the document of the application named on the command line.
 * The exit code is 2 for a wrong argument count and 0 otherwise.
 */
using System;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Acrobat;

namespace Examples
{
    /// <summary>004: arguments are an executable name and its full path; prints the retriever's answer.</summary>
    public static class Example004
    {
        public static int Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Examples.exe 004 EXECUTABLE_NAME EXECUTABLE_PATH");
                return 2;
            }
            var container = new ServiceContainer();
            container.Build<PluginRegistrator>();
            var retriever = container.GetInstance<IDocumentRetreiver>();
            Console.WriteLine("registered: " + retriever.GetType().FullName);
            var document = retriever.GetDocument(new ApplicationInfo { ExecutableName = args[0], ExecutableFullName = args[1] });
            // A null document is reported as "no document" rather than treated as an error.
            Console.WriteLine(document == null
                ? "no document"
                : $"title: {document.Title} | path: {document.Path} | type: {document.Type}");
            return 0;
        }
    }
}
