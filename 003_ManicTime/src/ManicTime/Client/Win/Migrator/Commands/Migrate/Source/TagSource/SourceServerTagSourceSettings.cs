/*
 * Carries a single mutable ServerId for a server tag source's settings, backed by a plain field.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceServerTagSourceSettings
    {
        private int _serverId;

        public int ServerId
        {
            get { return _serverId; }
            set { _serverId = value; }
        }
    }
}
