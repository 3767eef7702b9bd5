/*
 * Pairs a tags array with a notes string, both fixed at construction; the array is kept by
 * reference, so its elements can still change.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class TagNoteCombination
    {
        readonly string[] tags;
        readonly string notes;

        public string[] Tags => tags;

        public string Notes => notes;

        public TagNoteCombination(string[] tags, string notes)
        {
            this.tags = tags;
            this.notes = notes;
        }
    }
}
