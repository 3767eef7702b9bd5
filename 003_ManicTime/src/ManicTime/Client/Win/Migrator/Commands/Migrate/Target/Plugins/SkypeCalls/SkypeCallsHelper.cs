/*
 * Reports Skype calls timelines under the Exchange conversation-history calls schema name and
 * leaves every other value untouched.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Target.Plugins.SkypeCalls
{
    public static class SkypeCallsHelper
    {
        public static bool MigrateTargetValues(out string schemaName)
        {
            schemaName = SchemaConst.ExchangeConversationHistoryCallsSchemaName;

            return true;
        }
    }
}
