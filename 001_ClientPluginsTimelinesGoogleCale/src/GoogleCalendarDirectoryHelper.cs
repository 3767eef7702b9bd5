using System.IO;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Where the plug-in keeps its sign-in files under the plug-in's data directory: the stored
    /// credentials, one per user id, and the OAuth client secrets file the operator puts there.
    /// </summary>
    public class GoogleCalendarDirectoryHelper
    {
        private readonly PluginContext pluginContext;

        public GoogleCalendarDirectoryHelper(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public string CredentialsDirectory => Path.Combine(pluginContext.DataDirectoryPath, "GoogleCalendar", "Credentials");

        public string ClientSecretsPath => Path.Combine(pluginContext.DataDirectoryPath, "GoogleCalendar", "client_secrets.json");
    }
}
