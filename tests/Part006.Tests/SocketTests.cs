/*
 * Tests the socket plugin. Registration starts a WebSocket server, and JSON messages sent to its
 * /Documents path set each browser process's document and application status. Start reads the
 * server's port from private fields by reflection. Send writes the messages and closes the
 * connection. WaitFor polls until the retriever has handled them.
 */
using System;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Shared.DocumentTracking;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

// One class, so its tests run one after another: each starts servers that hold ports from 9880 up.
public class SocketTests
{
    private static IDocumentRetreiver Start(out IApplicationStatusProvider status, out int port)
    {
        var container = new ServiceContainer();
        container.Build<PluginRegistrator>();
        status = container.GetInstance<IApplicationStatusProvider>();
        var retriever = container.GetInstance<IDocumentRetreiver>();
        // Reflection reaches the private _documentSocketServer and then its _server, so renaming
        // either field breaks these tests.
        var server = typeof(SocketDocumentRetreiver).GetField("_documentSocketServer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(retriever);
        port = ((WebSocketServer)typeof(DocumentSocketServer).GetField("_server", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server)).Port;
        return retriever;
    }

    private static void Send(int port, params string[] messages)
    {
        // Disposing the client closes the connection once the messages are sent. The server
        // handles them later, which is why lookups go through WaitFor.
        using (var client = new WebSocket($"ws://127.0.0.1:{port}/Documents"))
        {
            client.Connect();
            foreach (var message in messages)
                client.Send(message);
        }
    }

    private static DocumentInfo WaitFor(IDocumentRetreiver retriever, string processName)
    {
        DocumentInfo document = null;
        // Up to 50 lookups 100 ms apart, about five seconds; returns null if nothing arrives.
        for (int i = 0; i < 50 && document == null; i++, Thread.Sleep(100))
            document = retriever.GetDocument(new ApplicationInfo { ProcessName = processName });
        return document;
    }

    private static ApplicationStatus? Status(IApplicationStatusProvider status, string processName) =>
        status.GetApplicationStatus(new ActiveProcess { ProcessName = processName }, IntPtr.Zero);

    [Fact]
    public void Messages_GiveEachBrowserItsDocumentAndStatus()
    {
        var retriever = Start(out var status, out var port);
        Send(port,
            "{\"ProcessName\":\"Chrome\",\"Title\":\"Example\",\"Url\":\"https://example.com/a?b=1\",\"IsPrivate\":true}",
            "{\"ProcessName\":\"firefox\",\"Title\":\"Org\",\"Url\":\"https://www.example.org/\",\"IsPrivate\":false}",
            "{\"ProcessName\":\"opera\",\"Title\":\"New tab\"}");

        // A message's process name is found under a longer process name and in a different case.
        var chrome = WaitFor(retriever, "google chrome");
        // The group name is the URL's host, the document name is the whole URL including its
        // query, and the type is WebSite.
        Assert.Equal(("example.com", "https://example.com/a?b=1", DocumentTypes.WebSite, "Example"),
            (chrome?.DocumentGroupName, chrome?.DocumentName, chrome?.DocumentType, chrome?.Title));
        Assert.Equal("www.example.org", WaitFor(retriever, "Firefox")?.DocumentGroupName);
        // A message without a Url gives no document, and a process that never sent one gives none
        // either.
        Assert.Null(retriever.GetDocument(new ApplicationInfo { ProcessName = "opera" }));
        Assert.Null(retriever.GetDocument(new ApplicationInfo { ProcessName = "msedge" }));

        // A message marked IsPrivate makes that process Inactive. Processes not marked, or never
        // heard from, stay Active.
        Assert.Equal(ApplicationStatus.Inactive, Status(status, "chrome"));
        Assert.Equal(ApplicationStatus.Active, Status(status, "firefox"));
        Assert.Equal(ApplicationStatus.Active, Status(status, "msedge"));
    }

    [Fact]
    public void SecondServer_TakesTheNextPort_AndServesIt()
    {
        Start(out _, out var first);
        var retriever = Start(out _, out var second);
        // The first server still holds its port, so the second binds the next one up.
        Assert.Equal(first + 1, second);
        Send(second, "{\"ProcessName\":\"chrome\",\"Title\":\"T\",\"Url\":\"http://localhost/x\"}");
        Assert.Equal("http://localhost/x", WaitFor(retriever, "chrome")?.DocumentName);
    }
}
