using System;
using System.Globalization;
using Finkit.ManicTime.Shared.Database;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.Server;
using ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagSource;
using ManicTime.Client.Win.Migrator.Core;

// The names under which the reader partials (and the migration steps) read row values, open scopes
// and set fields. A stored NULL comes as null; each reader says what it makes of it.

/// <summary>
/// Named scopes around a reading or a step; the scope ends when disposed and records nothing.
/// </summary>
internal static class NamedScope
{
    public static IDisposable Begin(string name, object state) => new EmptyScope();
}

/// <summary>
/// Numbers the code names by their own value; GetFactor is the progress share of the activity
/// step (MigrationStartupService.ProgressCapPercent).
/// </summary>
internal static class ConstantProvider
{
    public static int Get(int value) => value;

    public static int GetValue(int value) => value;

    public static int GetFactor(int value) => 95;
}

internal static class ValueCastExtensions
{
    /// <summary>
    /// The value as T; NULL gives default(T).
    /// </summary>
    public static T As<T>(this object value) => ValueConversion.To<T>(value);
}
