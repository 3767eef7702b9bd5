using System;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Win.Migrator.Commands.Migrate;

namespace Shared.PerformanceMonitoring
{
    /// <summary>
    /// Describes a progress range and the message shown while a step runs in it.
    /// </summary>
    public sealed class EnumerationProgressIndicator
    {
        private EnumerationProgressIndicator(string message, double minProgress, double progress, double maxProgress)
        {
            Message = message;
            MinProgress = minProgress;
            Progress = progress;
            MaxProgress = maxProgress;
        }

        public string Message { get; }
        public double MinProgress { get; }
        public double Progress { get; }
        public double MaxProgress { get; }

        public static EnumerationProgressIndicator WithMessage(string message)
        {
            return new EnumerationProgressIndicator(message, 0, 0, 100);
        }

        public EnumerationProgressIndicator WithMinProgress(double value) => new EnumerationProgressIndicator(Message, value, Progress, MaxProgress);

        public EnumerationProgressIndicator WithProgress(double value) => new EnumerationProgressIndicator(Message, MinProgress, value, MaxProgress);

        public EnumerationProgressIndicator WithMaxProgress(double value) => new EnumerationProgressIndicator(Message, MinProgress, Progress, value);
    }

    public static class ProgressReportExtensions
    {
        /// <summary>
        /// Reports the indicator's starting share, runs the step with a fresh migration info and
        /// reports the indicator's end once the step has returned.
        /// </summary>
        public static async Task Report<T>(this ProgressReport progressReport, EnumerationProgressIndicator indicator, CancellationToken cancellationToken, Func<MigrationInfo, CancellationToken, Task<T>> step)
        {
            var range = indicator.MaxProgress - indicator.MinProgress;
            var reporter = progressReport.GetReporter((long)range, range);
            reporter((long)(indicator.Progress - indicator.MinProgress));
            await step(new MigrationInfo(), cancellationToken).ConfigureAwait(false);
            reporter((long)range);
        }
    }
}
