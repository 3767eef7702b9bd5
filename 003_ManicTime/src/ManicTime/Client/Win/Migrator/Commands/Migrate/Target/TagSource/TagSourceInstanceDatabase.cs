/*
 * Stores migrated tag source instances in the target document database. The constructor registers
 * how TagSourceInstanceDocument is stored, so it must run before SaveAsync, which then creates
 * each document. The database, not the caller, supplies the instance ID and the last update time,
 * and the document exposes both read-only.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;


namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource
{
	public class TagSourceInstanceDatabase
	{
		private readonly DocumentDatabase documentDatabase;


		public TagSourceInstanceDatabase(DocumentDatabase documentDatabase)
		{
			this.documentDatabase = documentDatabase;

			// The primary key is the lowercased name, so names differing only in case share one
			// key. On an atomic save the document is rebuilt with the database's internal ID and
			// last write time, because those fields are readonly and only the full constructor can
			// set them.
			this.documentDatabase.Configure<TagSourceInstanceDocument>(
				DocumentConfiguration.Create<TagSourceInstanceDocument>()
					.KeyProtection(x => x.TagSourceInstanceId)
					.PrimaryKey(x => x.Name, name => name.ToLower())
					.Property(x => x.Timestamp)
					.Property(x => x.UpdatedUtcTime)
					.UseAtomicSave((document, metadata) => new TagSourceInstanceDocument(
						name: document.Name,
						tagSourceInstanceId: metadata.InternalId,
						serviceProviderId: document.ServiceProviderId,
						startingTags: document.StartingTags,
						isApprovedTagSource: document.IsApprovedTagSource,
						timestamp: document.Timestamp,
						updatedUtcTime: metadata.LastWriteUtcTime,
						settings: document.Settings)));
		}


		/// <summary>
		/// Returns whatever CreateAsync yields; a caller-built document still has
		/// TagSourceInstanceId 0.
		/// </summary>
		public async Task<TagSourceInstanceDocument> SaveAsync(TagSourceInstanceDocument tagSourceInstance, CancellationToken cancellationToken)
		{
			return await this.documentDatabase.CreateAsync(tagSourceInstance, cancellationToken).ConfigureAwait(false);
		}
	}


	public class TagSourceInstanceDocument
	{
		/// <summary>
		/// Readonly, set only by the full constructor, which the atomic save in
		/// TagSourceInstanceDatabase calls with the database's internal ID.
		/// </summary>
		private readonly int tagSourceInstanceId;
		private string serviceProviderId;
		private string name;
		private string[] startingTags;
		private bool isApprovedTagSource;
		private System.Dynamic.ExpandoObject settings;
		private readonly System.DateTime updatedUtcTime;
		private readonly string timestamp;


		public int TagSourceInstanceId => this.tagSourceInstanceId;


		public string ServiceProviderId
		{
			get { return this.serviceProviderId; }
			set { this.serviceProviderId = value; }
		}


		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}


		public string[] StartingTags
		{
			get { return this.startingTags; }
			set { this.startingTags = value; }
		}


		public bool IsApprovedTagSource
		{
			get { return this.isApprovedTagSource; }
			set { this.isApprovedTagSource = value; }
		}


		public System.Dynamic.ExpandoObject Settings
		{
			get { return this.settings; }
			set { this.settings = value; }
		}


		public System.DateTime UpdatedUtcTime => this.updatedUtcTime;


		public string Timestamp => this.timestamp;


        /// <summary>
        /// Leaves TagSourceInstanceId at 0, UpdatedUtcTime at DateTime.MinValue and Timestamp null.
        /// </summary>
        public TagSourceInstanceDocument() { }
		public TagSourceInstanceDocument(
			int tagSourceInstanceId,
			string serviceProviderId,
			string name,
			string[] startingTags,
			bool isApprovedTagSource,
			System.Dynamic.ExpandoObject settings,
			System.DateTime updatedUtcTime,
			string timestamp)
		{
			this.tagSourceInstanceId = tagSourceInstanceId;
			this.serviceProviderId = serviceProviderId;
			this.name = name;
			this.startingTags = startingTags;
			this.isApprovedTagSource = isApprovedTagSource;
			this.settings = settings;
			this.updatedUtcTime = updatedUtcTime;
			this.timestamp = timestamp;
		}
	}
}
