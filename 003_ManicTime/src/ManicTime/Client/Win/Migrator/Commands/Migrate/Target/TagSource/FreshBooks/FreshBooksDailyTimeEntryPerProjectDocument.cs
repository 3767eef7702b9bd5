/*
 * Tracks which time entries belong to one FreshBooks project on one day, keyed by an index string
 * of the form yyyy-MM-dd_Project_<id> that CreateIndex builds and GetDate and GetProjectId parse
 * back.
 */
using System;
using System.Globalization;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.TagSource.FreshBooks
{
	public class FreshBooksDailyTimeEntryPerProjectDocument
	{
		private string[] pluginOwnedTimeEntryIds;
		private string index;


		public string[] PluginOwnedTimeEntryIds
		{
			get { return this.pluginOwnedTimeEntryIds; }
			set { this.pluginOwnedTimeEntryIds = value; }
		}


		public string Index
		{
			get { return this.index; }
			set { this.index = value; }
		}


		public DateTime GetDate()
		{
			return DateTime.Parse(this.Index.Split('_')[0]);
		}


		public int GetProjectId()
		{
			// Splitting on '_' yields the date, the word Project and the ID, so an index ending
			// _Project_42 gives 42.
			return int.Parse(this.Index.Split('_')[2]);
		}


        public static string CreateIndex(string projectId, DateTime date)
		{
			return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "_Project_" + projectId;
		}


		public static FreshBooksDailyTimeEntryPerProjectDocument CreateNew(
			string projectId,
			DateTime date)
		{
			return new FreshBooksDailyTimeEntryPerProjectDocument
			{
				PluginOwnedTimeEntryIds = new string[] { },
				Index = CreateIndex(projectId, date)
			};
		}
    }
}
