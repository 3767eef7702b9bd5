// Stand-in for the host program's views that the timeline plug-ins (001, 002) call: the timeline
// factory, the wizard page base with its state, the view base class of 002's XAML view and the
// message buttons. The host itself is not available; an example or test sets a page's state, calls
// its steps as the host's wizard does and reads back what the page left there.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>Builds a new timeline of a registered type; Create and CreateTimeline are one call.</summary>
    public interface ITimelineFactory
    {
        Timeline Create(string typeName, string schemaName);
        Timeline CreateTimeline(string typeName, string schemaName);
    }

    /// <summary>What a timeline editor works on: the timeline being edited (none for a new one) and its results.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline Timeline { get; set; }
        public Timeline ExistingTimeline { get => Timeline; set => Timeline = value; }
        public List<Timeline> AddedTimelines { get; } = new List<Timeline>();
        public List<Timeline> CreatedTimelines => AddedTimelines;
        public List<Timeline> UpdatedTimelines { get; } = new List<Timeline>();
    }

    public class WizardMessages
    {
        public void SetError(Exception error, string text)
        {
        }
    }

    /// <summary>
    /// One page of the host's wizard. The host sets State, calls OnViewLoaded when the page shows,
    /// CanMoveToNextPage on continue and Cancel on cancel. Pairs of names with one meaning
    /// (State/WizardState, HelpLink/HelpTopic, NotifyPropertyChanged/OnPropertyChanged) share one value.
    /// </summary>
    public abstract class WizardModel<T> : INotifyPropertyChanged where T : new()
    {
        private bool isBusy;
        private bool isCancellable;

        public event PropertyChangedEventHandler PropertyChanged;

        public T State { get; set; } = new T();
        public T WizardState { get => State; set => State = value; }
        public string DisplayName { get; set; }
        public string TimelineName { get; set; }
        public string HelpTopic { get; set; }
        public string HelpLink { get => HelpTopic; set => HelpTopic = value; }
        public WizardMessages Messages { get; } = new WizardMessages();

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsCancellable
        {
            get => isCancellable;
            set
            {
                isCancellable = value;
                OnPropertyChanged(nameof(IsCancellable));
            }
        }

        public abstract bool IsLastPage { get; }

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<T> GetNextPage();

        public void Cancel() => OnCancel();

        public void Close(MessageButtons result)
        {
        }

        protected virtual void OnCancel()
        {
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>Base class of the host's views (WPF).</summary>
    public class ViewControl : UserControl
    {
    }

    public enum MessageButtons
    {
        Cancel
    }
}
