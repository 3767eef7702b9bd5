/*
 * Mutable data holder for one tag source instance: provider id, name, starting tags, approval
 * flag, serialized settings and document id, each backed by a plain field. It can be filled
 * through setters after the parameterless constructor, or by the seven-argument constructor, which
 * sets only four of these properties. TableName names the table as a constant.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource
{
    public class SourceTagSourceInstanceDocument
    {
        private string _serviceProviderId;

        public string ServiceProviderId
        {
            get { return _serviceProviderId; }
            set { _serviceProviderId = value; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string[] _startingTags;

        public string[] StartingTags
        {
            get { return _startingTags; }
            set { _startingTags = value; }
        }

        private bool _isApprovedTagSource;

        public bool IsApprovedTagSource
        {
            get { return _isApprovedTagSource; }
            set { _isApprovedTagSource = value; }
        }

        private string _serializedSettings;

        public string SerializedSettings
        {
            get { return _serializedSettings; }
            set { _serializedSettings = value; }
        }

        private int _documentId;

        public int DocumentId
        {
            get { return _documentId; }
            set { _documentId = value; }
        }

        public const string TableName = "TagSourceInstances";

        /// <summary>
        /// Leaves every property at its default until set: strings and the tag array null, the flag
        /// false and DocumentId zero.
        /// </summary>
        public SourceTagSourceInstanceDocument()
        {
        }

        /// <summary>
        /// One stored tag source: its index, its kind (the service provider id), name and settings.
        /// </summary>
        public SourceTagSourceInstanceDocument(int tagSourceIndex, int subIndex, string tagSourceName, string tagSourceGuid,
            string documentGuid, string documentData, string documentDescription)
        {
            // The index becomes DocumentId, the guid becomes ServiceProviderId and documentData
            // becomes SerializedSettings. subIndex, documentGuid and documentDescription are
            // ignored, and StartingTags and IsApprovedTagSource stay null and false.
            DocumentId = tagSourceIndex;
            Name = tagSourceName;
            ServiceProviderId = tagSourceGuid;
            SerializedSettings = documentData;
        }
    }
}
