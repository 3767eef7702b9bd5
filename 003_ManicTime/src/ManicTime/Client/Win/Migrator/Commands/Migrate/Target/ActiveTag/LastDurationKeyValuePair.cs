/*
 * Mutable pair of a string key and a TimeSpan duration. The constructor assigns both through the
 * property setters and checks neither value, so a null key is kept.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastDurationKeyValuePair
    {
        string key;
        TimeSpan value;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public TimeSpan Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public LastDurationKeyValuePair(string key, TimeSpan value)
        {
            Key = key;
            Value = value;
        }
    }
}
