/*
 * Three levels, None, Warn and Strict, each given by XmlEnum the exact text XmlSerializer reads
 * and writes.
 */
using System.Xml.Serialization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public enum ApproveServerTagsType
    {
        [XmlEnum("None")]
        None,
        [XmlEnum("Warn")]
        Warn,
        [XmlEnum("Strict")]
        Strict
    }
}
