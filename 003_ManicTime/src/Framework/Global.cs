using System;

/// <summary>
/// Marker for the services the migration hands around as one task context.
/// </summary>
public interface IMigrationTask
{
}

/// <summary>
/// Numbered look-up of strings the first commit does not hold. It returns only a placeholder that
/// carries the number; nothing is decoded.
/// </summary>
internal static class StringTable
{
    public static string Get(int id)
    {
        return "#" + id;
    }
}

internal class Pair<T1, T2>
{
    public Pair(T1 item1, T2 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }

    public T1 Item1 { get; }

    public T2 Item2 { get; }
}

internal class Triple<T1, T2, T3> : ManicTime.Client.Win.Migrator.Core.Trio<T1, T2, T3>
{
    public Triple(T1 item1, T2 item2, T3 item3) : base(item1, item2, item3)
    {
    }
}

/// <summary>
/// Named blocks of work; a block ends when the returned scope is disposed.
/// </summary>
internal static class Trace
{
    public static IDisposable Block(string name)
    {
        return new EmptyScope();
    }
}

/// <summary>
/// A scope that records nothing: the migrator keeps no timings or log scopes.
/// </summary>
internal sealed class EmptyScope : IDisposable
{
    public void Dispose()
    {
    }
}
