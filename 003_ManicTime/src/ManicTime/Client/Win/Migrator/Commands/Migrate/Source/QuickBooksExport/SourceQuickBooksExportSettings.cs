/*
 * Holds QuickBooks export settings as pairs of string properties, one Item and one Text for each
 * field: job, employee, service item, payroll item, notes and billable. Two further values, the
 * IsItemUnderJob flag and the Billable int, are stored alongside them. SettingsKey names the entry
 * the object is stored under. Every property is a plain get/set over its own field, with no checks
 * or links between them. Strings start as null, the flag as false and Billable as 0 until they are
 * set.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.QuickBooksExport
{
    public class SourceQuickBooksExportSettings
    {
        private string _jobItem;

        private string _jobText;

        private string _employeeItem;

        private string _employeeText;

        private string _serviceItemItem;

        private string _serviceItemText;

        private bool _isItemUnderJob;

        private string _payrollItemItem;

        private string _payrollItemText;

        private string _notesItem;

        private string _notesText;

        private string _billableItem;

        private int _billable;

        public string JobItem
        {
        get
        {
        return this._jobItem;
        }
        set
        {
        this._jobItem=value;
        }
        }
        public string JobText
        {
        get
        {
        return this._jobText;
        }
        set
        {
        this._jobText=value;
        }
        }
        public string EmployeeItem
        {
        get
        {
        return this._employeeItem;
        }
        set
        {
        this._employeeItem=value;
        }
        }
        public string EmployeeText
        {
        get
        {
        return this._employeeText;
        }
        set
        {
        this._employeeText=value;
        }
        }
        public string ServiceItemItem
        {
        get
        {
        return this._serviceItemItem;
        }
        set
        {
        this._serviceItemItem=value;
        }
        }
        public string ServiceItemText
        {
        get
        {
        return this._serviceItemText;
        }
        set
        {
        this._serviceItemText=value;
        }
        }
        /// <summary>
        /// A plain bool with no nullable form, so an unset value reads the same as false.
        /// </summary>
        public bool IsItemUnderJob
        {
        get
        {
        return this._isItemUnderJob;
        }
        set
        {
        this._isItemUnderJob=value;
        }
        }
        public string PayrollItemItem
        {
        get
        {
        return this._payrollItemItem;
        }
        set
        {
        this._payrollItemItem=value;
        }
        }
        public string PayrollItemText
        {
        get
        {
        return this._payrollItemText;
        }
        set
        {
        this._payrollItemText=value;
        }
        }
        public string NotesItem
        {
        get
        {
        return this._notesItem;
        }
        set
        {
        this._notesItem=value;
        }
        }
        public string NotesText
        {
        get
        {
        return this._notesText;
        }
        set
        {
        this._notesText=value;
        }
        }
        public string BillableItem
        {
        get
        {
        return this._billableItem;
        }
        set
        {
        this._billableItem=value;
        }
        }
        /// <summary>
        /// An int rather than a bool, so any number is held as given; 0 is also what an unset
        /// object reads.
        /// </summary>
        public int Billable
        {
        get
        {
        return this._billable;
        }
        set
        {
        this._billable=value;
        }
        }

        /// <summary>
        /// A const, so its value is compiled into every caller; changing it means rebuilding each
        /// assembly that uses it.
        /// </summary>
        public const string SettingsKey = "QuickBooksExportSettings";
    }
}
