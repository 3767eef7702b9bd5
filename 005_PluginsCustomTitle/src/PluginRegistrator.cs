/*
 * Plugin entry point that builds the title retriever over the plugin's common and data directories
 * and registers it as a document retriever. It then carries an older rules file over from the
 * application's common data directory and writes the default rules if no common file exists.
 * Disposal stops the retriever's watcher.
 */
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;

namespace Plugins.CustomTitle
{
    [Plugin]
    public class PluginRegistrator : IDisposable
    {
        private readonly CustomTitleRetreiver retreiver;

        public PluginRegistrator(IGlobalAppSettingsSnapshot appSettingsSnapshot, IServiceRegistry serviceRegistry, PluginContext pluginContext)
        {
            retreiver = new CustomTitleRetreiver(pluginContext.CommonDataDirectoryPath, pluginContext.DataDirectoryPath);
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(retreiver);

            MigrateRulesFile(Path.Combine(appSettingsSnapshot.GetCommonDataDirectoryPath(), "TitleRules.txt"), retreiver.GetCommonRulesFilePath());
            CreateRulesFileIfMissing(retreiver.GetCommonRulesFilePath());
        }

        /// <summary>
        /// Moves user edits from the old location. An old file equal to the defaults is simply
        /// deleted. Otherwise it is copied when the new file is missing or still holds the
        /// defaults. A customised new file is left alone and the old file stays in place. Errors
        /// are logged, not thrown.
        /// </summary>
        private void MigrateRulesFile(string oldFilePath, string newFilePath)
        {
            try
            {
                if (!File.Exists(oldFilePath))
                    return;

                if (File.ReadAllText(oldFilePath) == Resource.DefaultRules)
                {
                    File.Delete(oldFilePath);
                    return;
                }

                if (!File.Exists(newFilePath))
                {
                    EnsureDirectoryExists(newFilePath);
                    File.Copy(oldFilePath, newFilePath);
                }
                else if (File.ReadAllText(newFilePath) == Resource.DefaultRules)
                {
                    File.Delete(newFilePath);
                    File.Copy(oldFilePath, newFilePath);
                }
            }
            catch (Exception ex)
            {
                LogService.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Runs after migration, so a migrated file is never overwritten with the defaults.
        /// </summary>
        private void CreateRulesFileIfMissing(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    EnsureDirectoryExists(filePath);
                    File.WriteAllText(filePath, Resource.DefaultRules);
                    LogService.Instance.LogFormat("Custom Title: created rules file {0}", filePath);
                }
            }
            catch (Exception ex)
            {
                LogService.Instance.Log(ex);
            }
        }

        /// <summary>
        /// Creates the parent directory if needed, because File.Copy and File.WriteAllText fail
        /// when it is missing.
        /// </summary>
        private static void EnsureDirectoryExists(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (directory != null && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public void Dispose()
        {
            retreiver.Dispose();
        }
    }
}
