/*
 * Holds a list of LastDurationKeyValuePair entries; the constructor stores the given list
 * reference, and the settable property lets it be replaced.
 */
using System.Collections.Generic;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastTimerDurations
    {
        public List<LastDurationKeyValuePair> DurationList { get; set; }

        public LastTimerDurations(List<LastDurationKeyValuePair> durationList)
        {
            DurationList = durationList;
        }
    }
}
