/*
 * Holds the pomodoro work and break tag-and-note combinations. The constructor assigns both
 * through the setters, either can be replaced later, and neither is checked, so null is accepted
 * for either.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastPomodoroTag
    {
        TagNoteCombination workTag;
        TagNoteCombination breakTag;

        public TagNoteCombination WorkTag
        {
            get { return workTag; }
            set { workTag = value; }
        }

        public TagNoteCombination BreakTag
        {
            get { return breakTag; }
            set { breakTag = value; }
        }

        public LastPomodoroTag(TagNoteCombination workTag, TagNoteCombination breakTag)
        {
            WorkTag = workTag;
            BreakTag = breakTag;
        }
    }
}
