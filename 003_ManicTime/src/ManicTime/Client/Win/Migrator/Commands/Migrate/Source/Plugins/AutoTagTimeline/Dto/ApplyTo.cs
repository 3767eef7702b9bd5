/*
 * Lists three scopes, All, Selected and NotSelected, implicitly numbered 0 to 2.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline.Dto
{
    public enum ApplyTo
    {
        All,
        Selected,
        NotSelected,
    }
}
