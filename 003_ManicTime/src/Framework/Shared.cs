/*
 * Shared support types: an in-memory holder of the current settings set, the default data folder
 * path, small file-path helpers, and dictionary extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>
    /// Settings kept in memory for the life of the process.
    /// </summary>
    public class MemorySettingsSource
    {
        public MemorySettingsSource(DynamicSettings settings)
        {
            // The setter is public. Replacing Settings is how a new set becomes visible to later
            // snapshots.
            Settings = settings;
        }

        public DynamicSettings Settings { get; set; }
    }

    public class AppPaths
    {
        private AppPaths(string dataDirectory)
        {
            DataDirectory = dataDirectory;
        }

        public string DataDirectory { get; }

        /// <summary>
        /// The data folder is the current folder.
        /// </summary>
        public static AppPaths GetDefault()
        {
            // Read on every call, so the result follows any change to the process's current
            // directory.
            return new AppPaths(Environment.CurrentDirectory);
        }
    }

    public class TempFileHandler
    {
        public string CombinePathWithCurrentExecutablePathFolder(string fileName)
        {
            // Resolves against the application's base directory, not the current directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        public static void CreateDirectoryPathIfNotExists(string path)
        {
            // Directory.CreateDirectory does nothing if the directory exists, and it creates any
            // missing parent directories.
            Directory.CreateDirectory(path);
        }
    }

    public static class DictionaryExtensions
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> items)
        {
            foreach (var item in items)
            {
                // Add throws on a duplicate key. Items added before the duplicate stay in the
                // dictionary.
                dictionary.Add(item.Key, item.Value);
            }
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            // Returns default(TValue) when the key is missing.
            dictionary.TryGetValue(key, out var value);
            return value;
        }
    }
}
