/*
 * A static flag shared by the whole process that records whether the migration completed.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate
{
    public static class MigrationResult
    {
        static bool completed;
        public static bool Completed { get { return completed; } set { completed = value; } }
    }
}
