/*
 * Tests the title-rules plugin. Registration writes a default rules file into the common data
 * directory and migrates an older file from the app directory. Lookups apply tab-separated rules
 * keyed by application key, common file before local file. The common file is re-read after it is
 * edited while the plugin runs. Start builds a container whose settings point at App and whose
 * plugin context names the common and local directories. Each test works under its own temp root,
 * which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using HostStandIn;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

public class CustomTitleTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "part005-" + Guid.NewGuid().ToString("N"));
    private string App => Path.Combine(root, "app");
    private string Common => Path.Combine(root, "common", "TitleRules.txt");
    private string Local => Path.Combine(root, "local", "TitleRules.txt");

    public void Dispose() => Directory.Delete(root, true);

    /// <summary>
    /// The registrator is returned so callers can dispose it with using before they inspect the
    /// files.
    /// </summary>
    private PluginRegistrator Start(out IDocumentRetreiver retriever)
    {
        var container = new ServiceContainer();
        container.RegisterInstance<IGlobalAppSettingsSnapshot>(new AppSettingsSnapshot(App));
        container.RegisterInstance(new PluginContext { CommonDataDirectoryPath = Path.GetDirectoryName(Common), DataDirectoryPath = Path.GetDirectoryName(Local) });
        var registrator = container.Build<PluginRegistrator>();
        retriever = container.GetInstance<IDocumentRetreiver>();
        return registrator;
    }

    private static void Write(string path, params string[] lines)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Ends with a newline, so a rule appended later starts on its own line.
        File.WriteAllText(path, string.Join(Environment.NewLine, lines) + Environment.NewLine);
    }

    private static DocumentInfo Get(IDocumentRetreiver retriever, string key, string title) =>
        retriever.GetDocument(new ApplicationInfo { Key = key, Title = title });

    [Fact]
    public void Registration_CreatesDefaultRulesFile_AndMigratesOldOnes()
    {
        using (Start(out var retriever))
        {
            Assert.IsType<CustomTitleRetreiver>(retriever);
            var lines = File.ReadAllLines(Common);
            Assert.NotEmpty(lines);
            // The default file holds only comment lines, so on its own it yields no titles.
            Assert.All(lines, l => Assert.StartsWith("#", l));
        }
        var defaultText = File.ReadAllText(Common);

        // An old file still holding the default text is deleted.
        Directory.CreateDirectory(App);
        // An old file whose text equals the default is deleted on the next start.
        File.WriteAllText(App + "/TitleRules.txt", defaultText);
        using (Start(out _)) { }
        Assert.False(File.Exists(App + "/TitleRules.txt"));

        // An edited old file replaces a default new one and is kept.
        Write(App + "/TitleRules.txt", "ed\t(.*) - Ed\t$1");
        using (Start(out var retriever))
            Assert.Equal("a.txt", Get(retriever, "ed", "a.txt - Ed").ProductionName);
        Assert.True(File.Exists(App + "/TitleRules.txt"));

        // A new file that is no longer default is not overwritten.
        Write(App + "/TitleRules.txt", "other\t(.*)\t$1");
        using (Start(out _)) { }
        // The common file is no longer the default, so the new old-file text is not copied. The
        // common file still holds the rule migrated before.
        Assert.Equal("ed\t(.*) - Ed\t$1", File.ReadAllLines(Common).Single());
    }

    [Fact]
    public void GetDocument_TakesFirstRuleGivingAName_CommonBeforeLocal()
    {
        // Fields are key, title pattern and replacement, with optional path pattern and path
        // replacement. The comment line and the malformed pattern give no rule. For "b.md [/docs]
        // - Ed" the rule ending "- Ed$" fails, the ED rule's title pattern gives "b.md", and its
        // path pattern with $2/$1 gives "/docs/b.md".
        Write(Common,
            "# comment\tline",
            "ed\t(malformed\t$1",
            "ed\t^nomatch (.*)\t$1",
            "ed\t^(\\S+) - Ed$",
            "ED\t^(\\S+) \\[\t\t^(\\S+) \\[(.+)\\] - Ed$\t$2/$1",
            "viewer\t(.*)\t\t^nomatch (.*)\t$1");
        // The local ed rule would answer "b.md!", but the common rule answers first.
        Write(Local, "ed\t^(\\S+) \\[\t$1!", "viewer\t^(.*) - V$\tlocal $1");
        using (Start(out var retriever))
        {
            // Key "Ed" finds rules written as "ed": a rule with no replacement gives group 1 as
            // both name and path.
            var replaced = Get(retriever, "Ed", "a.txt - Ed");
            Assert.Equal(("a.txt", "a.txt", DocumentTypes.File), (replaced.ProductionName, replaced.ProductionPath, replaced.Type));
            var grouped = Get(retriever, "ed", "b.md [/docs] - Ed");
            Assert.Equal(("b.md", "/docs/b.md"), (grouped.ProductionName, grouped.ProductionPath));
            // The common viewer rule's path pattern never matches, so the local rule answers.
            Assert.Equal("local x", Get(retriever, "viewer", "x - V").ProductionName);
            // A title that no ed rule matches gives null.
            Assert.Null(Get(retriever, "ed", "nothing here"));
            Assert.Null(Get(retriever, "other", "a.txt - Ed"));
        }
    }

    [Fact]
    public void GetDocument_PicksUpAnEditOfTheCommonRulesFile()
    {
        using (Start(out var retriever))
        {
            Assert.Null(Get(retriever, "ed", "a.txt - Ed"));
            // The edit is noticed asynchronously, so the loop below polls up to 50 times at 100 ms
            // intervals.
            File.AppendAllText(Common, "ed\t(.*) - Ed\t$1" + Environment.NewLine);
            DocumentInfo document = null;
            for (int i = 0; i < 50 && document == null; i++, Thread.Sleep(100))
                document = Get(retriever, "ed", "a.txt - Ed");
            Assert.Equal("a.txt", document?.ProductionName);
        }
    }
}
