/*
 * Defines the document types and small store classes the new store uses for timesheets, client
 * settings and accounting export settings. Each store class takes a DocumentDatabase, registers
 * its type's document configuration in its constructor, and writes through CreateAsync, so the
 * configuration is always in place before the first save. A timesheet gets its id from the store
 * when it is saved, a setting is keyed by its name, and the export settings use the default
 * configuration.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.TimeSheet;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timesheets
{
    /// <summary>
    /// A saved timesheet view: what it shows, for which range, timelines and rounding.
    /// </summary>
    public class Timesheet
    {
        /// <summary>
        /// LoadTimesheets leaves this at 0; the atomic save sets it from the store's internal id.
        /// </summary>
        public int TimesheetId { get; set; }
        public string Name { get; set; }
        public string NameTranslationKey { get; set; }
        public string Filter { get; set; }
        public bool UseTimeFormat { get; set; }
        public TotalType TotalBy { get; set; }
        /// <summary>
        /// Stored as an int cast from SourceDateRangeType; LoadTimesheets uses Today when the
        /// source had no range.
        /// </summary>
        public int DateRangeType { get; set; }
        public int DateRangeFrom { get; set; }
        public int DateRangeTo { get; set; }
        public bool IncludeComments { get; set; }
        public bool HideZeroResultColumns { get; set; }
        public int[] ColumnTypes { get; set; }
        /// <summary>
        /// These are keys of migrated timelines, not source timeline ids.
        /// </summary>
        public string[] TimelineKeys { get; set; }
        public bool EnableRounding { get; set; }
        public int RoundingPrecision { get; set; }
        public RoundingOption RoundingOption { get; set; }
        public bool NeverRoundToZero { get; set; }
    }

    public class TimesheetDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The atomic-save callback copies metadata.InternalId into TimesheetId, so the
            // timesheet that CreateAsync returns carries the id it was given.
            documentDatabase.Configure(DocumentConfiguration.Create<Timesheet>()
                .KeyProtection(x => x.TimesheetId)
                .UseAtomicSave((timesheet, metadata) =>
                {
                    timesheet.TimesheetId = metadata.InternalId;
                    return timesheet;
                }));
        }

        public Task<Timesheet> CreateAsync(Timesheet timesheet, CancellationToken cancellationToken)
        {
            return documentDatabase.CreateAsync(timesheet, cancellationToken);
        }
    }
}

namespace Shared.Storage.AppSettings
{
    /// <summary>
    /// One setting of the client, stored under its name.
    /// </summary>
    public class Setting
    {
        public string Name { get; set; }
        /// <summary>
        /// Value is typed as object, so the stored document holds whatever value the settings set
        /// supplied.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// The client settings, one document per setting: saving a set adds its settings and replaces
    /// those of the same name, and leaves the others.
    /// </summary>
    public class SettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public SettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // The name itself is used as the primary key, unchanged.
            documentDatabase.Configure(DocumentConfiguration.Create<Setting>().PrimaryKey(x => x.Name, name => name));
        }

        public async Task SaveAsync(DynamicSettings settings, CancellationToken cancellationToken)
        {
            // Writes one document per entry, awaiting each before starting the next, in the order
            // of settings.Values.
            foreach (var setting in settings.Values)
                await documentDatabase.CreateAsync(new Setting { Name = setting.Key, Value = setting.Value }, cancellationToken).ConfigureAwait(false);
        }
    }
}

namespace Shared.Storage.QuickBooksSettings
{
    /// <summary>
    /// Which accounting items and texts the export fills, one document.
    /// </summary>
    public class QuickBooksSettings
    {
        public string JobItem { get; set; }
        public string JobText { get; set; }
        public string EmployeeItem { get; set; }
        public string EmployeeText { get; set; }
        public string ServiceItemItem { get; set; }
        public string ServiceItemText { get; set; }
        public bool IsItemUnderJob { get; set; }
        public string PayrollItemItem { get; set; }
        public string PayrollItemText { get; set; }
        public string NotesItem { get; set; }
        public string NotesText { get; set; }
        public string BillableItem { get; set; }
        public int Billable { get; set; }
    }

    public class QuickBooksSettingsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public QuickBooksSettingsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            documentDatabase.Configure(DocumentConfiguration.Create<QuickBooksSettings>());
        }

        public Task<QuickBooksSettings> SaveAsync(QuickBooksSettings settings, CancellationToken cancellationToken)
        {
            // Returns the object from CreateAsync, stored under the default configuration
            // registered in the constructor.
            return documentDatabase.CreateAsync(settings, cancellationToken);
        }
    }
}
