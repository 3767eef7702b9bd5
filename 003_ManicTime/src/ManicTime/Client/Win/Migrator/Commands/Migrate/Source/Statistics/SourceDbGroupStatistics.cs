namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// Group statistics row; the operator is kept as its stored text, not mapped to an enum.
    /// </summary>
    public class SourceDbGroupStatistics
    {
        private int _groupStatisticsId;

        private string _operator;

        public int GroupStatisticsId
        {
        get
        {
        return this._groupStatisticsId;
        }
        set
        {
        this._groupStatisticsId=value;
        }
        }
        public string Operator
        {
        get
        {
        return this._operator;
        }
        set
        {
        this._operator=value;
        }
        }
    }
}
