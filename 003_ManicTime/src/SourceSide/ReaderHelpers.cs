using System;
using Finkit.ManicTime.Shared.Database;

// What the reader partials (and the migration steps) call to open scopes, name numbers and read row
// values. A stored NULL comes as null; each reader says what it makes of it.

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
