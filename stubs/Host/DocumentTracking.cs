// Stand-in for the host's document-tracking API that the document-retriever plug-ins (004, 005,
// 006) call: retriever and status-provider contracts, application and document information, the
// retriever base class, document types, the app-settings snapshot and the host's log. The host
// itself is not available; the log writes to standard error.
using System;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class ApplicationInfo
    {
        public string ExecutableName { get; set; }
        public string ExecutableFullName { get; set; }
        public string ProcessName { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
    }

    /// <summary>The plug-ins name one concept differently; each name pair shares one field.</summary>
    public class DocumentInfo
    {
        public string Title { get; set; }
        public string ProductionName { get => Title; set => Title = value; }
        public string Path { get; set; }
        public string ProductionPath { get => Path; set => Path = value; }
        public string DocumentName { get => Path; set => Path = value; }
        public DocumentTypes Type { get; set; }
        public DocumentTypes DocumentType { get => Type; set => Type = value; }
        public string DocumentGroupName { get; set; }
    }

    public enum DocumentCacheOption
    {
        ReturnOldDocumentIfNewInfoNotFound,
        NoLibraryInformation
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }

    public class ActiveProcess
    {
        public string ProcessName { get; set; }
    }

    public enum ApplicationStatus
    {
        Active,
        Inactive
    }

    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }

    public class LogService
    {
        public static LogService Instance { get; } = new LogService();

        public void Log(Exception ex) => ApplicationLog.WriteError(ex);

        public void LogFormat(string format, params object[] args) => ApplicationLog.WriteInfo(string.Format(format, args));
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    /// <summary>Asks the retriever whether the application is its process before asking for the document.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) =>
            CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo GetDocumentInfo(ApplicationInfo application);
    }
}

namespace Finkit.ManicTime.Shared.DocumentTracking
{
    public enum DocumentTypes
    {
        File,
        WebSite
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        string GetCommonDataDirectoryPath();
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception ex) => Console.Error.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message);

        public static void WriteInfo(string text) => Console.Error.WriteLine("info: " + text);
    }
}

namespace HostStandIn
{
    /// <summary>The host's app settings, holding only the common data folder.</summary>
    public class AppSettingsSnapshot : IGlobalAppSettingsSnapshot
    {
        private readonly string commonDataDirectoryPath;

        public AppSettingsSnapshot(string commonDataDirectoryPath)
        {
            this.commonDataDirectoryPath = commonDataDirectoryPath;
        }

        public string GetCommonDataDirectoryPath() => commonDataDirectoryPath;
    }
}
