/*
 * Mutable holder for a timesheet's saved rounding settings: an enable flag, an integer precision,
 * a RoundingOption from the shared timesheet library and a never-round-to-zero flag. Each property
 * only reads and writes its backing field, and nothing here applies rounding or checks the values.
 */
using Oblatix.ManicTime.Shared.TimeSheet;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        private bool _enableRounding;

        public bool EnableRounding
        {
            get { return _enableRounding; }
            set { _enableRounding = value; }
        }

        private int _roundingPrecision;

        public int RoundingPrecision
        {
            get { return _roundingPrecision; }
            set { _roundingPrecision = value; }
        }

        private RoundingOption _roundingOption;

        public RoundingOption RoundingOption
        {
            get { return _roundingOption; }
            set { _roundingOption = value; }
        }

        private bool _neverRoundToZero;

        public bool NeverRoundToZero
        {
            get { return _neverRoundToZero; }
            set { _neverRoundToZero = value; }
        }
    }
}
