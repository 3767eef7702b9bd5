/*
 * Combines several tasks' progress into one integer percentage and writes it to the console. Each
 * GetReporter call registers a share and returns a callback. The callback scales its task's raw
 * value into that share's part of totalPct, then sums all shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport
    {
        readonly List<ProgressShare> taskProgresses = new List<ProgressShare>();
        int lastProgress = 0;

        public Action<long> GetReporter(long totalValue, double totalPct)
        {

            ProgressShare taskProgress = new ProgressShare();
            this.taskProgresses.Add(taskProgress);
            return (long value) =>
            {
                // The value is clamped to the range 0 to totalValue before scaling. For example,
                // with totalValue 200, totalPct 50 and value 100, the share is 100 * 50 / 200 =
                // 25.
                taskProgress.Fraction = Math.Max(Math.Min(value, totalValue), 0) * totalPct / totalValue;
                ReportPercentDone(taskProgresses.Sum(x => x.Fraction));
            };
        }

        void ReportPercentDone(double percent)
        {
            // Truncation means 24.9 reports 24, and nothing is printed until the whole number
            // changes.
            int newProgress = (int)percent;
            if (this.lastProgress != newProgress)
            {
                Console.WriteLine(newProgress);
                this.lastProgress = newProgress;
            }
        }

        public void ReportCompleted()
        {
            // This forces 100 even when the shares sum to less.
            this.ReportPercentDone(100);
        }

        internal class ProgressShare
        {
            double fraction;
            public double Fraction { get { return fraction; } set { fraction = value; } }
        }
    }
}
