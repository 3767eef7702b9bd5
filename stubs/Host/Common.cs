// Stand-in for the host program's common services that the timeline plug-ins (001, 002) call:
// translator, help topics, colours, clock, delegate command and the enumerable helper. The host
// itself is not available; HostStandIn.Translator is the plain translator an example or test uses.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared;

namespace Finkit.ManicTime.Common
{
    /// <summary>Looks up a user-facing text by its key; Get and GetString are one look-up.</summary>
    public interface ITranslator
    {
        string Get(string key);
        string GetString(string key);
    }

    /// <summary>Help topics the host's help opens, by topic id.</summary>
    public static class WebTopics
    {
        public const string HelpAddGoogleTimeline = "help/add-google-calendar-timeline";
        public const string HelpAddOutlookTimeline = "help/add-outlook-calendar-timeline";
    }

    public static class Color
    {
        public static int AsArgb(byte red, byte green, byte blue) => ColorFactory.FromRgb(red, green, blue);
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class ColorFactory
    {
        /// <summary>An opaque colour as one ARGB integer: 0xFF alpha, then red, green, blue.</summary>
        public static int FromRgb(byte red, byte green, byte blue) => unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue;
    }

    public static class Clock
    {
        public static DateTimeOffset Now() => DateTimeOffset.Now;
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Common.Core
{
    /// <summary>A command that runs an action while it is enabled.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool isEnabled = true;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) => isEnabled;

        public void Execute(object parameter) => execute();
    }
}

// Namespaces 002's loader imports without using anything from them.
namespace Finkit.ManicTime.Client.DayViews
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Finkit.ManicTime.Shared.Threading
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace HostStandIn
{
    /// <summary>The host's translator without its language files: a text set here, else the key itself.</summary>
    public class Translator : ITranslator
    {
        public Dictionary<string, string> Texts { get; } = new Dictionary<string, string>();

        public string Get(string key) => Texts.TryGetValue(key, out var text) ? text : key;

        public string GetString(string key) => Get(key);
    }
}
