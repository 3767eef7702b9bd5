/*
 * Holds one ServerDocuments row: the server it belongs to, a paused flag and a last change time.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public class SourceServerDocument
    {
        private bool _isPaused;

        private int _serverId;

        public bool IsPaused
        {
        get
        {
        return this._isPaused;
        }
        set
        {
        this._isPaused=value;
        }
        }
        public int ServerId
        {
        get
        {
        return this._serverId;
        }
        set
        {
        this._serverId=value;
        }
        }

        public const string TableName = "ServerDocuments";

        public long LastChangeTime { get; set; }

        public SourceServerDocument()
        {
        }

        /// <summary>
        /// Sets ServerId from serverId. IsPaused stays false and LastChangeTime stays 0 unless they
        /// are set afterwards.
        /// </summary>
        public SourceServerDocument(int id, int serverId, string key, string data, string createdAt, string modifiedAt)
        {
            ServerId = serverId;
        }
    }
}
