/*
 * Names three tag kinds with explicit values 0 to 2, so each name keeps its number even if members
 * are reordered.
 */
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using Shared.Storage.Sqlite;
using System.Data.SqlServerCe;
using System.Xml.Serialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum AutoTagType
    {
        Regular = 0,
        Absorb = 1,
        Append = 2,
    }
}
