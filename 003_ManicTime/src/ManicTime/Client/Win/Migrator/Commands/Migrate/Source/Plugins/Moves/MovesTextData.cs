/*
 * Holds a Moves plugin's credential and data strings; FromXml builds an instance from XML through
 * TextDataXml.Read.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    [Serializable]
    public class MovesTextData
    {
        public string Credential { get; set; }

        public string MovesData { get; set; }

        public static MovesTextData FromXml(string xml) => TextDataXml.Read<MovesTextData>(xml);
    }
}
