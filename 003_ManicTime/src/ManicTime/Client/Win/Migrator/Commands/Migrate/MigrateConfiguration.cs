/*
 * Immutable pair of source database path and password, created once the source file is found and
 * then registered for later services.
 */
namespace ManicTime.Client.Win.Migrator.Commands.Migrate;

public class MigrateConfiguration
{
  public MigrateConfiguration(string sourceDatabasePath, string databasePassword)
  {
    this.SourceDatabasePath = sourceDatabasePath;
    this.DatabasePassword = databasePassword;
  }

  public string SourceDatabasePath { get; }

  public string DatabasePassword { get; }
}
