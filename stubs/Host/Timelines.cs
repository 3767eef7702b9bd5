// Stand-in for the host program's timeline API that the timeline plug-ins (001, 002) call:
// timelines and their types, activities, groups, folders, the timeline and source registries,
// activity fetchers and day-view loaders. The host itself is not available; HostStandIn.TimelineRegistry
// keeps what the plug-ins register so that an example or a test can take it back out, and builds
// timelines and entities through the registered factories as the host does.
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Plugins.Timelines
{
    /// <summary>A kind of timeline; its display name is read through the given function on each read.</summary>
    public class TimelineType
    {
        private readonly Func<string> getDisplayName;

        /// <param name="context">What the plug-in hands the type to work with (its context or repository).</param>
        /// <param name="flag">Passed by 001 only; its meaning is not known here, so it is not used.</param>
        public TimelineType(object context, string typeName, Func<string> getDisplayName, bool flag = false)
        {
            TypeName = typeName;
            this.getDisplayName = getDisplayName;
        }

        public string TypeName { get; }
        public string DisplayName => getDisplayName();
    }

    /// <summary>
    /// One timeline: its type, its user-given name (also called Title) and a bag of typed
    /// properties that a plug-in's subclass keeps its settings in.
    /// </summary>
    public class Timeline
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly Func<Timeline, string> getDefaultDisplayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; set; }
        public string Name { get; set; }
        public string Title { get => Name; set => Name = value; }
        public string DisplayName => string.IsNullOrEmpty(Name) ? getDefaultDisplayName(this) : Name;
        public string Description { get; set; }
        public int Color { get; set; }
        public string Plugin { get; private set; }

        public void SetPlugin(string plugin) => Plugin = plugin;

        protected T GetPropertyValueOrDefault<T>(string key) => properties.TryGetValue(key, out var value) ? (T)value : default(T);

        protected void SetValue(string key, object value) => properties[key] = value;
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public int Color { get; set; }
        public string TextData { get; set; }

        public void SetTitle(string title) => Name = title;
        public void SetUniqueKey(string key) => Id = key;
        public void SetColor(int color) => Color = color;
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    /// <summary>
    /// One activity on a timeline. The Set… methods and the properties are two names for the same
    /// values; SetProperty and Description share one bag.
    /// </summary>
    public class Activity
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public string Name { get; set; }
        public string Description
        {
            get => properties.TryGetValue("Description", out var value) ? (string)value : null;
            set => properties["Description"] = value;
        }
        public DateTime StartLocalTime { get; set; }
        public DateTime EndLocalTime { get; set; }
        public bool IsFullDay { get; set; }
        public bool Anonymous { get; set; }
        public string TextData { get; set; }
        public Group Group { get; set; }

        public void SetTitle(string title) => Name = title;
        public void SetProperty(string name, object value) => properties[name] = value;
        public void SetStartTime(DateTime time) => StartLocalTime = time;
        public void SetEndTime(DateTime time) => EndLocalTime = time;
        public void SetIsFullDay(bool isFullDay) => IsFullDay = isFullDay;
        public void AddGroup(Group group) => Group = group;
    }

    /// <summary>An activity that belongs to at most one group.</summary>
    public class SingleGroupActivity : Activity
    {
        public SingleGroupActivity(Group group)
        {
            Group = group;
        }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    /// <summary>Creates a timeline's entities: groups, and activities through the factory registered for its type.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>
    /// Reads a timeline's activities for a range of days. startDate and endDate are the host's day
    /// numbers, both included: whole days since 0001-01-01 (DateTime.MinValue), that is
    /// date.Ticks / TimeSpan.TicksPerDay.
    /// </summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    /// <summary>Loads timelines for the day view and reports each result (or the error) through onLoadComplete.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }

    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public IEnumerable<Activity> Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public enum SourceTypeCategory
    {
        None,
        Calendar
    }

    public enum RecordingMode
    {
        None,
        RequiresConfiguration
    }

    /// <summary>A source of timelines as the host lists it to the user: name, help topic, texts and link.</summary>
    public class SourceType
    {
        private readonly Func<string> getDisplayName;

        public SourceType(string name, Func<string> getDisplayName, SourceTypeCategory category = SourceTypeCategory.None)
        {
            Name = name;
            this.getDisplayName = getDisplayName;
            Category = category;
        }

        public string Name { get; }
        public string DisplayName => getDisplayName();
        public SourceTypeCategory Category { get; }
        public RecordingMode RecordingMode { get; set; }
        public string HelpTopic { get; private set; }
        public List<string> LineTexts { get; } = new List<string>();
        public Func<string> GetLink { get; private set; }

        public SourceType AddHelpTopic(string topic)
        {
            HelpTopic = topic;
            return this;
        }

        public SourceType AddLineText(string key)
        {
            LineTexts.Add(key);
            return this;
        }

        public SourceType AddLink(Func<string> getLink)
        {
            GetLink = getLink;
            return this;
        }

        public SourceType SetHelp(string topic, Func<string> getLink) => AddHelpTopic(topic).AddLink(getLink);
    }

    public interface ITimelineTypeRegistry
    {
        void RegisterTimelineFactory(string typeName, Func<Timeline> factory);
        void RegisterTimelineEntityFactory(string typeName, Func<Activity> factory);
        void RegisterTimelineType(TimelineType timelineType);
    }

    /// <summary>Each pair of methods with one meaning (001's name, 002's name) fills the same registration.</summary>
    public interface ISourceTypeRegistry
    {
        void RegisterHandler(string typeName, IActivityFetcher fetcher);
        void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher);
        void RegisterSourceType(SourceType sourceType);
        void RegisterSourceTimelineInformationFactory(SourceType sourceType);
        void RegisterTimelineEditor(string typeName, Func<WizardModel<TimelineEditorWizardState>> getEditor);
        void RegisterSourceTimelineEditor(string typeName, Func<WizardModel<TimelineEditorWizardState>> getEditor);
        void RegisterTimelineDayViewLoader(string typeName, IDayViewLoader loader);
    }
}

namespace HostStandIn
{
    /// <summary>
    /// The host's timeline and source registries in their plainest form: every registration is kept
    /// by type name, and timelines and activities are built through the registered factories.
    /// </summary>
    public class TimelineRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, ITimelineEntityFactory
    {
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new Dictionary<string, Func<Timeline>>();
        public Dictionary<string, Func<Activity>> EntityFactories { get; } = new Dictionary<string, Func<Activity>>();
        public List<TimelineType> TimelineTypes { get; } = new List<TimelineType>();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();
        public List<SourceType> SourceTypes { get; } = new List<SourceType>();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> TimelineEditors { get; } = new Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();

        /// <summary>Registers this object in the container under each host interface it stands in for.</summary>
        public void AddTo(ServiceContainer container)
        {
            container.RegisterInstance<ITimelineTypeRegistry>(this);
            container.RegisterInstance<ISourceTypeRegistry>(this);
            container.RegisterInstance<ITimelineFactory>(this);
            container.RegisterInstance<ITimelineEntityFactory>(this);
        }

        public void RegisterTimelineFactory(string typeName, Func<Timeline> factory) => TimelineFactories[typeName] = factory;
        public void RegisterTimelineEntityFactory(string typeName, Func<Activity> factory) => EntityFactories[typeName] = factory;
        public void RegisterTimelineType(TimelineType timelineType) => TimelineTypes.Add(timelineType);

        public void RegisterHandler(string typeName, IActivityFetcher fetcher) => ActivityFetchers[typeName] = fetcher;
        public void RegisterActivityFetcher(string typeName, IActivityFetcher fetcher) => RegisterHandler(typeName, fetcher);
        public void RegisterSourceType(SourceType sourceType) => SourceTypes.Add(sourceType);
        public void RegisterSourceTimelineInformationFactory(SourceType sourceType) => RegisterSourceType(sourceType);
        public void RegisterTimelineEditor(string typeName, Func<WizardModel<TimelineEditorWizardState>> getEditor) => TimelineEditors[typeName] = getEditor;
        public void RegisterSourceTimelineEditor(string typeName, Func<WizardModel<TimelineEditorWizardState>> getEditor) => RegisterTimelineEditor(typeName, getEditor);
        public void RegisterTimelineDayViewLoader(string typeName, IDayViewLoader loader) => DayViewLoaders[typeName] = loader;

        /// <summary>Builds a new timeline of a registered type; the schema name is not used here.</summary>
        public Timeline CreateTimeline(string typeName, string schemaName) => TimelineFactories[typeName]();
        public Timeline Create(string typeName, string schemaName) => CreateTimeline(typeName, schemaName);

        public T Create<T>(Timeline timeline)
        {
            if (typeof(T) == typeof(Group))
                return (T)(object)new Group();
            return (T)(object)EntityFactories[timeline.TypeName]();
        }
    }
}
