/*
 * Small helpers for the migrator: error logging to the console, the holder of the parsed command,
 * and string extensions for file paths.
 */
using System;
using System.IO;
using ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting;

namespace ManicTime.Client.Win.Migrator.Logging
{
    /// <summary>
    /// Errors go to the console as Error entries.
    /// </summary>
    public static class LogService
    {
        public static void LogError(string message)
        {
            // Each message is written as one Error entry.
            MigratorConsoleWriter.Write(new ConsoleEntry.Error(message));
        }

        public static void LogError(Exception exception)
        {
            // The exception's ToString text includes its type, message, stack trace and any inner
            // exceptions.
            LogError(exception.ToString());
        }
    }
}

namespace ManicTime.Client.Win.Migrator.CommandLineParsing
{
    public class CommandLineParserResult
    {
        public CommandLineParserResult(string command)
        {
            Command = command;
        }

        /// <summary>
        /// The first argument; empty when there is none.
        /// </summary>
        public string Command { get; }
    }
}

namespace ManicTime.Client.Win.Migrator.Extensions
{
    public static class StringExtensions
    {
        public static bool IsFileExists(this string path)
        {
            // Returns false, rather than throwing, for null, empty or invalid paths and for
            // directories.
            return File.Exists(path);
        }

        public static string CombinePathWith(this string path, string other)
        {
            // When other is a rooted path, Path.Combine returns other alone.
            return Path.Combine(path, other);
        }

        public static FileInfo FileInfo(this string path)
        {
            return new FileInfo(path);
        }

        public static bool IsPresent(this string value)
        {
            // Text made only of whitespace still counts as present.
            return !string.IsNullOrEmpty(value);
        }
    }
}
