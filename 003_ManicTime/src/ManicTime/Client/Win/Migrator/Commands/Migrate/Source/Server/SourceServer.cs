/*
 * Holds one Servers row: the server id, url, user name, password, tag-sync options and a string
 * Guid. It has an empty constructor for object initializers and serializers, and a row constructor
 * that copies id, url and guid.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server
{
    public class SourceServer
    {
        private int _serverId;

        private string _url;

        private string _username;

        private string _password;

        private bool _syncTagsFromServer;

        private ApproveServerTagsType _approveServerTagsType;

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
        public string Url
        {
        get
        {
        return this._url;
        }
        set
        {
        this._url=value;
        }
        }
        public string Username
        {
        get
        {
        return this._username;
        }
        set
        {
        this._username=value;
        }
        }
        public string Password
        {
        get
        {
        return this._password;
        }
        set
        {
        this._password=value;
        }
        }
        public bool SyncTagsFromServer
        {
        get
        {
        return this._syncTagsFromServer;
        }
        set
        {
        this._syncTagsFromServer=value;
        }
        }
        /// <summary>
        /// An unset value is the enum member whose value is 0, the same as
        /// default(ApproveServerTagsType).
        /// </summary>
        public ApproveServerTagsType ApproveServerTagsType
        {
        get
        {
        return this._approveServerTagsType;
        }
        set
        {
        this._approveServerTagsType=value;
        }
        }

        public const string TableName = "Servers";

        /// <summary>
        /// A string property named Guid. Inside this class the name means this property, so
        /// System.Guid has to be written in full here.
        /// </summary>
        public string Guid { get; set; }

        public SourceServer()
        {
        }

        /// <summary>
        /// Sets ServerId, Url and Guid from the row. Username, Password and both tag options keep
        /// their defaults (null, false and the enum's zero value) until they are set afterwards.
        /// </summary>
        public SourceServer(int id, string name, string url, string guid, long? version, string lastConnected)
        {
            ServerId = id;
            Url = url;
            Guid = guid;
        }
    }
}
