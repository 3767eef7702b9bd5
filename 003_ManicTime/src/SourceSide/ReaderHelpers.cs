using System;
using Finkit.ManicTime.Shared.Database;

// What the reader partials (and the migration steps) call to open scopes and read row values. A
// stored NULL comes as null; each reader says what it makes of it.

/// <summary>
/// Named scopes around a reading or a step; the scope ends when disposed and records nothing.
/// </summary>
internal static class NamedScope
{
    public static IDisposable Begin(string name, object state) => new EmptyScope();
}

internal static class ValueCastExtensions
{
    /// <summary>
    /// The value as T; NULL gives default(T).
    /// </summary>
    public static T As<T>(this object value) => ValueConversion.To<T>(value);
}
