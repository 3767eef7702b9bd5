/*
 * Immutable pair of a key and a report group type, listed in a group statistic's GroupKeys.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        public string Key { get; }
        public int ReportGroupType { get; }
        
        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            Key = key;
            ReportGroupType = reportGroupType;
        }
    }
}
