/*
 * Persists statistics group documents into a DocumentDatabase for the migration target. The
 * constructor registers how a StatisticsGroupDto is keyed, named on disk, timestamped and given
 * back its metadata. SaveAsync then chooses between create and update based on the group's id.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public StatisticsDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
            // Registration happens only here, so every later SaveAsync depends on it. The metadata
            // callback parses MetadataId with int.Parse, which throws if that id is not numeric.
            documentDatabase.Configure<StatisticsGroupDto>(
                DocumentConfiguration.Create<StatisticsGroupDto>()
                    .WithName("StatisticsGroupId")
                    .WithPrimaryKey(x => x.StatisticsGroupId, false)
                    .WithIdFormat(x => GetStatisticsGroupId(x), id => GetStatisticsGroupFileName(id))
                    .WithUpdatedTime(x => x.UpdatedUtcTime, false)
                    .AddProperty(x => x.Timestamp)
                    .WithMetadataUpdating((json, md) => 
                        json.SetMetadata(int.Parse(md.MetadataId), md.Timestamp, md.ModifiedOn)));
        }

        private static string GetStatisticsGroupId(StatisticsGroupDto dto)
        {
            return dto.StatisticsGroupId.ToString();
        }

        private static string GetStatisticsGroupFileName(string id)
        {
            // The stored file name is the id string run through GetMd5Hash, so group 7 is stored
            // under the hash of "7".
            return id.GetMd5Hash();
        }

        public async Task<StatisticsGroupDto> SaveAsync(StatisticsGroupDto statisticsGroup, CancellationToken cancellationToken)
        {
            // Id 0 marks a group that has never been saved, as built by the short
            // StatisticsGroupDto constructor; any other id is sent to UpdateAsync as an existing
            // document.
            if (statisticsGroup.StatisticsGroupId == 0)
                return await documentDatabase.CreateAsync<StatisticsGroupDto>(
                    statisticsGroup,
                    cancellationToken)
                    .ConfigureAwait(false);

            return await documentDatabase.UpdateAsync<StatisticsGroupDto>(
                statisticsGroup,
                cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
