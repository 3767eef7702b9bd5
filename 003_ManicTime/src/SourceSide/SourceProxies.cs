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
internal static class ConnectionFactory2
{
    public static IDisposable dun(string name, object state) => new EmptyScope();

    public static IDisposable Create(string name, object state) => new EmptyScope();

    public static IDisposable BeginScope(string name, object state) => new EmptyScope();

    public static IDisposable Open(string name, object state) => new EmptyScope();

    public static IDisposable Start(string name, object state) => new EmptyScope();
}

/// <summary>
/// A local time and the same instant in UTC, as one offset time.
/// </summary>
internal static class ValueCombiner
{
    public static DateTimeOffset Combine(DateTime localTime, DateTime utcTime)
        => ManicTime.Client.Win.Migrator.Infrastructure.DateTimeHelper.CreateDateTimeOffset(localTime, utcTime);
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

internal static class aza
{
    public static int gra(Trio<int, int, int> item) => item.Item1;
}

internal static class azc
{
    public static int gre(Trio<int, int, int> item) => item.Item2;
}

internal static class azd
{
    public static int grg(Trio<int, int, int> item) => item.Item3;
}

internal static class SingletonHolder048
{
    public static void Assign(SourceTagSourceInstanceDocument document, int id) => document.DocumentId = id;
}

internal static class SingletonHolder054
{
    public static void Assign(SourceTagSourceInstanceCacheDocument document, int id) => document.TagSourceInstanceId = id;
}

internal static class SingletonHolder060
{
    public static void Assign(SourceServer server, int value) => server.ServerId = value;
}

internal static class SingletonHolder061
{
    public static void Assign(SourceServer server, string value) => server.Url = value;
}

internal static class SingletonHolder062
{
    public static void Assign(SourceServer server, string value) => server.Username = value;
}

internal static class SingletonHolder063
{
    public static void Assign(SourceServer server, string value) => server.Password = value;
}

internal static class SingletonHolder064
{
    public static void Assign(SourceServer server, bool value) => server.SyncTagsFromServer = value;
}

internal static class SingletonHolder065
{
    public static void Assign(SourceServer server, ApproveServerTagsType value) => server.ApproveServerTagsType = value;
}

internal static class ValueCastExtensions
{
    /// <summary>
    /// The value as T; NULL gives default(T).
    /// </summary>
    public static T As<T>(this object value) => ValueConversion.To<T>(value);
}
