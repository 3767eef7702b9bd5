/*
 * Three options with explicit values 0 to 2, whose names pair day and tag with one note, combined
 * notes or no notes.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets;
using Shared.Storage.Sqlite;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks
{
    public enum FreshBooksSyncGroupOption
    {
        DayTagNote = 0,
        DayTagCombinedNotes = 1,
        DayTagWithoutNotes = 2
    }
}
