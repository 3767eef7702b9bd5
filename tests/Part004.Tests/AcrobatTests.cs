/*
 * Checks the document retriever that the plugin registers. It returns nothing for other processes
 * and switches itself off after a COM failure. The private _disabled flag is read by reflection.
 */
using System.Reflection;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Acrobat;
using Xunit;

public class AcrobatTests
{
    /// <summary>
    /// Reads the private _disabled field by reflection, so renaming that field breaks this helper.
    /// </summary>
    private static bool Disabled(IDocumentRetreiver retriever) =>
        (bool)typeof(AcrobatRetreiver).GetField("_disabled", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(retriever);

    private static IDocumentRetreiver Start()
    {
        var container = new ServiceContainer();
        container.Build<PluginRegistrator>();
        return container.GetInstance<IDocumentRetreiver>();
    }

    [Fact]
    public void Retriever_AsksComOnlyForItsProcess_AndStopsAfterAComFailure()
    {
        var retriever = Start();
        Assert.IsType<AcrobatRetreiver>(retriever);

        // A process other than the retriever's own gets null and leaves the retriever enabled.
        Assert.Null(retriever.GetDocument(new ApplicationInfo { ExecutableName = "other.exe", ExecutableFullName = "/x/other.exe" }));
        Assert.False(Disabled(retriever));

        // The process name is the placeholder of its hidden string; COM activation fails here.
        Assert.Null(retriever.GetDocument(new ApplicationInfo { ExecutableName = "#33710.exe", ExecutableFullName = "/x/#33710.exe" }));
        // After the failed COM activation the retriever is disabled, so it stops asking COM.
        Assert.True(Disabled(retriever));
    }
}
