using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels.BackupItems
{
  /// <summary>
  /// PostgreSQL0 Provides utility methods related to PostgreSQL backups and restores.
  /// </summary>
  public class PostgreSqlBackupHelper
  {
    /// <summary>
    /// PostgreSQL configuration model
    /// </summary>
    private PostgreSQLConfigModel _configModel;

    /// <summary>
    /// Path of the PostgreSQL client executable (psql lives in bin)
    /// </summary>
    private string _dbClientPath;

    /// <summary>
    /// Path of the PostgreSQL dump executable (pg_dump lives in bin)
    /// </summary>
    private string _dbAdminPath;

    /// <summary>
    /// Always overwritten by the constructor.
    /// </summary>
    private string _dbType = VelraNoMigration.PackageNames.Postgresql;

    /// <summary>
    /// Constructor of the PostgreSqlBackupHelper class
    /// </summary>
    /// <param name="configModel">PostgreSQL configuration model</param>
    public PostgreSqlBackupHelper(PostgreSQLConfigModel configModel, string dbType = "postgresql")
    {
      this._configModel = configModel;
      this._dbType = dbType;
      this._dbClientPath = PathConvertor.GetFullPath(AppSettings.basePath, VelraNoMigration.BrandStrings.PackageRootDir, this._dbType, VelraNoMigration.PathLayout.PackageSubDir, VelraNoMigration.PathLayout.BinDir, VelraNoMigration.ExecutableNames.Psql + VelraNoMigration.ExecutableNames.ExeExtension);
      this._dbAdminPath = PathConvertor.GetFullPath(AppSettings.basePath, VelraNoMigration.BrandStrings.PackageRootDir, this._dbType, VelraNoMigration.PathLayout.PackageSubDir, VelraNoMigration.PathLayout.BinDir, VelraNoMigration.ExecutableNames.PgDump + VelraNoMigration.ExecutableNames.ExeExtension);
      // no package installed: Debian's client tools (the Services page runs Debian's server the same way)
      if (!File.Exists(this._dbClientPath) && !OperatingSystem.IsWindows()) this._dbClientPath = Path.Combine("/usr/bin", Path.GetFileName(this._dbClientPath));
      // The fallback applies only off Windows and only when the package file is missing. It keeps
      // just the file name, including ExeExtension.
      if (!File.Exists(this._dbAdminPath) && !OperatingSystem.IsWindows()) this._dbAdminPath = Path.Combine("/usr/bin", Path.GetFileName(this._dbAdminPath));
    }

    /// <summary>
    /// Get the bind (listen) address of the currently-running VelraNo PostgreSQL instance.
    /// Mirrors MySqlBackupHelper.GetRunningDb: reads back-end settings for the running instance.
    /// </summary>
    public static string GetRunningDb(string dbType = "postgresql")
    {
      var runningDb = AppSettings.Instance.AllServices
        .Where(service => service.ServiceName == dbType
          && service.IsEnabled == true
          && service.IsInstalled == true);

      // Only enabled and installed services count. Where never returns null, so the empty case is
      // what returns null here.
      if (runningDb == null || !runningDb.Any())
        return null;

      ServiceItemModel runningDbItem = null;
      foreach (var dbItem in runningDb)
      {
        // The first service that reports Running wins, in AllServices order.
        if (VelraNo.ServiceProcessManager.ServiceManager.GetServiceStatus(dbItem.DisplayName) == ServiceStatus.Running)
        {
          runningDbItem = dbItem;
          break;
        }
      }

      if (runningDbItem == null)
        return null;

      // the server's config model as JSON (what the callers deserialize); without a saved one, the stock model on the started port
      string config = DatabaseHelper.GetSettingValueByName($"{dbType}{VelraNoMigration.PathLayout.VersionSegment}{runningDbItem.MajorVersion}_config");
      // The fallback model sets only the port, taken from the service's default. Every other field
      // keeps the model's defaults.
      return !string.IsNullOrEmpty(config) ? config : JsonSerializer.Serialize(new PostgreSQLConfigModel(runningDbItem.MajorVersion) { Port = $"{VelraNo.ServiceProcessManager.ServiceManager.GetDefaultPort(runningDbItem.DisplayName)}" });
    }

    /// <summary>
    /// Get all database names.
    /// Uses psql to list databases.
    /// </summary>
    public List<string> GetAllDatabase()
    {
      using (var process = new Process())
      {
        var psi = new ProcessStartInfo
        {
          FileName = this._dbClientPath,
          UseShellExecute = false,
          CreateNoWindow = true,
          RedirectStandardError = true,
          RedirectStandardOutput = true,
          StandardOutputEncoding = System.Text.Encoding.UTF8,
          EnvironmentVariables =
          {
            { VelraNoMigration.EnvironmentVarNames.PgOptions, VelraNoMigration.PostgreSqlConstants.OnErrorStop }
          }
        };

        AppendPostgresConnectionArguments(psi);
        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlCommand);
        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.PgListDbs);
        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlTuplesOnly);

        process.StartInfo = psi;
        process.Start();

        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();

        // Null signals failure, and the error text is discarded. Unlike the MySQL helper, no
        // schemas are filtered from the list.
        if (process.ExitCode != 0)
          return null;

        // Each line is trimmed and empty lines are dropped. Tuples-only output carries no header
        // rows.
        var result = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(x => x.Trim())
          .Where(x => !string.IsNullOrEmpty(x))
          .ToList();

        return result;
      }
    }

    /// <summary>
    /// Backs up SPECIFIED databases by their names via pg_dump.
    /// </summary>
    public bool BackupByDatabaseName(List<string> nameList)
    {
      if (this._configModel == null || nameList == null || !nameList.Any())
        return false;

      // Make sure we have completed the repair and path migration, otherwise we may get the wrong path
      var backupBase = BackupPathResolver.ResolveBackupBaseDir();
      var backupDir = BackupPathResolver.ResolveCategoryDir(backupBase, this._dbType);
      if (!Directory.Exists(backupDir))
        Directory.CreateDirectory(backupDir);

      var outputPath = Path.Combine(backupDir, $"{ _dbType}{VelraNoMigration.CommandArgs.BackupFileDate}{DateTime.Now.Ticks}{VelraNoMigration.PathLayout.VersionSeparator}{this._configModel.DbServerVersion}{VelraNoMigration.CommandArgs.BackupFileExt}");

      // UTF-8 without a BOM, so the file begins with the \connect line itself rather than a
      // byte-order mark.
      using (var writer = new StreamWriter(outputPath, false, new UTF8Encoding(false)))
      {
        // One file holds every database, in nameList order. The names are not filtered.
        foreach (var db in nameList)
        {
          // the \connect line names the database for the restore (ExtractDatabaseNamesFromBackup), which creates it first
          writer.WriteLine($"\\connect {QuotePostgresIdentifier(db)}");
          using (var process = new Process())
          {
            var psi = new ProcessStartInfo
            {
              FileName = this._dbAdminPath,
              UseShellExecute = false,
              RedirectStandardOutput = true,
              StandardOutputEncoding = System.Text.Encoding.UTF8,
              RedirectStandardError = true,
              CreateNoWindow = true,
              EnvironmentVariables =
              {
                { VelraNoMigration.EnvironmentVarNames.PgOptions, VelraNoMigration.PostgreSqlConstants.OnErrorStop }
              }
            };

            AppendPostgresConnectionArguments(psi);
            psi.ArgumentList.Add(VelraNoMigration.CommandArgs.PgDbOnly);
            psi.ArgumentList.Add(db);

            process.StartInfo = psi;
            process.Start();

            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            // Output is appended before the exit check. A failing pg_dump returns false
            // immediately; the file keeps what was written so far and gets no sidecar.
            writer.Write(output);
            writer.Flush();
            process.WaitForExit();

            if (process.ExitCode != 0)
              return false;
          }
        }
      }

      // Success also requires a non-empty file.
      var success = File.Exists(outputPath) && new FileInfo(outputPath).Length > 0;
      if (success)
        BackupPathResolver.WriteSidecar(outputPath, this._dbType, this._dbType);

      return success;
    }

    /// <summary>
    /// Appends the connection arguments used by every psql/pg_dump invocation:
    /// host / port / username. The connection is authenticated by the <c>PGPASSWORD</c>
    /// environment variable set on the child process (never a command-line argument), so
    /// the database password cannot leak via the process list or debug logs.
    /// </summary>
    private void AppendPostgresConnectionArguments(ProcessStartInfo psi)
    {
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlHost);
      psi.ArgumentList.Add(ResolvePrimaryHost(this._configModel.ListenAddresses));
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlPasswordFlag);
      psi.ArgumentList.Add(this._configModel.Port.ToString());
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.PgUsername);
      psi.ArgumentList.Add(this._configModel.RootUser ?? string.Empty);
      // The password is set only in the child's environment and never appears in ArgumentList.
      psi.EnvironmentVariables[VelraNoMigration.EnvironmentVarNames.PgPassword] = this._configModel.RootPassword;
    }

    /// <summary>
    /// PostgreSQL's -h host can be a comma/space separated list. For single-host connection
    /// we default to the first non-empty token, or to 127.0.0.1 if nothing is configured.
    /// </summary>
    public static string ResolvePrimaryHost(string listenAddresses)
    {
      if (string.IsNullOrWhiteSpace(listenAddresses))
        return VelraNoMigration.HostNames.Localhost;

      string first = listenAddresses
        .Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(s => s.Trim().Trim('"', '\''))
        .FirstOrDefault(s => s.Length > 0) ?? string.Empty;

      // listen_addresses='*' means "all interfaces". For connection,
      // psql/pg_dump still need a concrete host, so translate '*' -> 127.0.0.1.
      if (string.IsNullOrEmpty(first) || first == VelraNoMigration.HostNames.WildCardAll)
        return VelraNoMigration.HostNames.Localhost;
      return first;
    }

    /// <summary>
    /// Quotes a PostgreSQL identifier with double quotes and escapes embedded quotes.
    /// </summary>
    public static string QuotePostgresIdentifier(string name)
    {
      // Example: my"db becomes "my""db", and null becomes "".
      return $"\"{(name ?? string.Empty).Replace("\"", "\"\"")}\"";
    }

    /// <summary>
    /// Escapes a string literal for SQL statements passed through psql.
    /// </summary>
    public static string EscapePostgresStringLiteral(string value)
    {
      // Only single quotes are doubled. Example: O'Brien becomes O''Brien.
      return (value ?? string.Empty).Replace("'", "''");
    }

    /// <summary>
    /// Extract the database names referenced in the first 500 lines of a PostgreSQL SQL backup file
    /// </summary>
    public List<string> ExtractDatabaseNamesFromBackup(string backupFilePath)
    {
      List<string> databaseNames = new List<string>();

      if (!File.Exists(backupFilePath))
        throw new FileNotFoundException("Backup file does not exist", backupFilePath);

      // Quotes are optional, and the name stops at a quote or whitespace. Doubled quotes inside a
      // quoted name are not unescaped.
      Regex createDatabaseRegex = new Regex(@"CREATE DATABASE\s+\x22?([^\x22\s]+)\x22?", RegexOptions.IgnoreCase);

      // A \connect target also stops at a semicolon.
      Regex connectRegex = new Regex(@"\\connect\s+\x22?([^\x22\x3B\s]+)\x22?", RegexOptions.IgnoreCase);

      int lineCount = 0;
      using (var reader = new StreamReader(backupFilePath))
      {
        string line;
        // Only the first 500 lines are scanned. A \connect or CREATE DATABASE after that point is
        // not found.
        while ((line = reader.ReadLine()) != null && lineCount < 500)
        {
          lineCount++;

          Match createMatch = createDatabaseRegex.Match(line);
          // List.Contains keeps first-seen order and compares names case-sensitively.
          if (createMatch.Success && !databaseNames.Contains(createMatch.Groups[1].Value))
            databaseNames.Add(createMatch.Groups[1].Value);

          Match connectMatch = connectRegex.Match(line);
          if (connectMatch.Success && !databaseNames.Contains(connectMatch.Groups[1].Value))
            databaseNames.Add(connectMatch.Groups[1].Value);
        }
      }

      return databaseNames;
    }

    /// <summary>
    /// Restore multiple databases via psql (supports pg_dump plain-SQL output).
    /// </summary>
    public bool RestoreMultipleDatabases(string backupFilePath, out List<string> restoredDatabases)
    {
      restoredDatabases = new List<string>();

      try
      {
        var databaseNames = ExtractDatabaseNamesFromBackup(backupFilePath);
        if (databaseNames.Count == 0)
        {
          // With no names in the file, the whole file is replayed into the default database.
          if (RestoreSingleDatabase(VelraNoMigration.PostgreSqlConstants.DefaultDatabaseName, backupFilePath))
          {
            restoredDatabases.Add(VelraNoMigration.PostgreSqlConstants.DefaultDatabaseName);
            return true;
          }

          return false;
        }

        // every database of the file exists first; the file (its \connect lines switch databases) is replayed once
        foreach (string databaseName in databaseNames)
        {
          if (CheckDatabaseExists(databaseName) || CreateDatabase(databaseName))
            restoredDatabases.Add(databaseName);
        }

        // psql first connects to the first ensured database. restoredDatabases may be filled even
        // when this returns false.
        return restoredDatabases.Count > 0 && RestoreSingleDatabase(restoredDatabases[0], backupFilePath);
      }
      catch (Exception ex)
      {
        DebugLog.Log($"Exception occurred while restoring PostgreSQL multiple databases: {ex.Message}", "MySqlBackupHelper.RestoreMultipleDatabases", "W");
        return false;
      }
    }

    /// <summary>
    /// Runs psql against one database with the file and stop-on-error. The result is the exit code
    /// only, and any exception, such as a missing executable, gives false.
    /// </summary>
    private bool RestoreSingleDatabase(string databaseName, string backupFilePath)
    {
      try
      {
        var restoreStartInfo = new ProcessStartInfo
        {
          FileName = _dbClientPath,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = true,
        };

        AppendPostgresConnectionArguments(restoreStartInfo);
        restoreStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PgDbOnly);
        restoreStartInfo.ArgumentList.Add(databaseName);
        restoreStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.FileFlag);
        restoreStartInfo.ArgumentList.Add(backupFilePath);
        restoreStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PgOnError);
        restoreStartInfo.ArgumentList.Add(VelraNoMigration.PostgreSqlConstants.OnErrorStop);

        using (var process = Process.Start(restoreStartInfo))
        {
          if (process == null) return false;

          process.OutputDataReceived += (sender, e) =>
          {
            if (!string.IsNullOrEmpty(e.Data))
              Debug.WriteLine($"[PostgreSqlBackupHelper] " + VelraNoMigration.LogOutputPrefix + e.Data);
          };
          process.ErrorDataReceived += (sender, e) =>
          {
            if (!string.IsNullOrEmpty(e.Data))
              Debug.WriteLine($"[PostgreSqlBackupHelper] " + VelraNoMigration.LogErrorPrefix + e.Data);
          };
          process.BeginOutputReadLine();
          process.BeginErrorReadLine();

          process.WaitForExit();
          return process.ExitCode == 0;
        }
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Connects to the default database, because the database being checked may not exist yet.
    /// </summary>
    private bool CheckDatabaseExists(string databaseName)
    {
      try
      {
        var checkStartInfo = new ProcessStartInfo
        {
          FileName = _dbClientPath,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = true,
        };

        AppendPostgresConnectionArguments(checkStartInfo);
        checkStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PgDbOnly);
        checkStartInfo.ArgumentList.Add(VelraNoMigration.PostgreSqlConstants.DefaultDatabaseName);
        checkStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlTuplesOnly);
        checkStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlCommand);
        checkStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlDbExistsQuery + EscapePostgresStringLiteral(databaseName) + VelraNoMigration.CommandArgs.MysqlQuoteEnd);

        using (var process = Process.Start(checkStartInfo))
        {
          if (process == null) return false;
          string output = process.StandardOutput.ReadToEnd();
          process.WaitForExit();
          return process.ExitCode == 0 && output.Trim() == VelraNoMigration.CommandArgs.NumberZero;
        }
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Also connects to the default database, since CREATE DATABASE cannot target the database
    /// being created.
    /// </summary>
    private bool CreateDatabase(string databaseName)
    {
      try
      {
        var createStartInfo = new ProcessStartInfo
        {
          FileName = _dbClientPath,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = true,
        };

        AppendPostgresConnectionArguments(createStartInfo);
        createStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PgDbOnly);
        createStartInfo.ArgumentList.Add(VelraNoMigration.PostgreSqlConstants.DefaultDatabaseName);
        createStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlCommand);
        // The identifier is quoted, so mixed case and special characters in the name are kept as
        // written.
        createStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.PsqlCreateDb + QuotePostgresIdentifier(databaseName));

        using (var process = Process.Start(createStartInfo))
        {
          if (process == null) return false;
          process.WaitForExit();
          return process.ExitCode == 0;
        }
      }
      catch (Exception)
      {
        return false;
      }
    }
  }
}
