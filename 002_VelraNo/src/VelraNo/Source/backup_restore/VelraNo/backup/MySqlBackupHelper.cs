using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ServiceProcessManager;
using System.Web;
using System.Text.Json;


namespace VelraNo.ViewModels.BackupItems
{
  /// <summary>
  /// MySQL0 Provides utility methods related to MySQL backups and restores.
  /// </summary>
  public class MySqlBackupHelper
  {
    /// <summary>
    /// MySQL configuration model
    /// </summary>
    private MySQLConfigModel _configModel;

    /// <summary>
    /// Path of the MySQL client executable
    /// </summary>
    private string _mysqlPath = PathConvertor.GetFullPath(AppSettings.basePath, VelraNoMigration.PathLayout.BinDir, VelraNoMigration.ExecutableNames.Mysql + VelraNoMigration.ExecutableNames.ExeExtension);

    /// <summary>
    /// Database type for the current backup lane: mysql or mariadb.
    /// </summary>
    private string _dbType = VelraNoMigration.PackageNames.Mysql;

    /// <summary>
    /// Path of the MySQL dump executable
    /// </summary>
    private string _mysqlAdminPath;

    /// <summary>
    /// Schemas that are never offered for backup.
    /// </summary>
    private static readonly string[] _hiddenSchemas = { VelraNoMigration.SystemSchemas.InformationSchema, VelraNoMigration.SystemSchemas.PerformanceSchema };

    /// <summary>
    /// Constructor of the MySqlBackupHelper class
    /// </summary>
    /// <param name="configModel">MySQL configuration model</param>
    public MySqlBackupHelper(MySQLConfigModel configModel, string dbType)
    {
      this._configModel = configModel;
      this._dbType = dbType;
      // Replaces the field initializer's path. The client is looked up under the package directory
      // for _dbType, and both the mysql and mariadb lanes use the MariaDb executable name.
      this._mysqlPath = PathConvertor.GetFullPath(AppSettings.basePath, VelraNoMigration.BrandStrings.PackageRootDir, this._dbType, VelraNoMigration.PathLayout.PackageSubDir, VelraNoMigration.PathLayout.BinDir, VelraNoMigration.ExecutableNames.MariaDb + VelraNoMigration.ExecutableNames.ExeExtension);
      // This is the MariaDbAdmin executable. BackupByDatabaseName starts it with the MysqlDump
      // argument followed by the database names.
      this._mysqlAdminPath = PathConvertor.GetFullPath(AppSettings.basePath, VelraNoMigration.BrandStrings.PackageRootDir, this._dbType, VelraNoMigration.PathLayout.PackageSubDir, VelraNoMigration.PathLayout.BinDir, VelraNoMigration.ExecutableNames.MariaDbAdmin + VelraNoMigration.ExecutableNames.ExeExtension);
      // no package installed: Debian's client tools (the Services page runs Debian's server the same way)
      if (!File.Exists(this._mysqlPath) && !OperatingSystem.IsWindows()) this._mysqlPath = Path.Combine("/usr/bin", Path.GetFileName(this._mysqlPath));
      // The fallback applies only off Windows and only when the package file is missing. It keeps
      // just the file name, including ExeExtension. On Windows a missing path is kept, and the
      // later Process.Start fails.
      if (!File.Exists(this._mysqlAdminPath) && !OperatingSystem.IsWindows()) this._mysqlAdminPath = Path.Combine("/usr/bin", Path.GetFileName(this._mysqlAdminPath));
    }

    /// <summary>
    /// Get running MySQL database address
    /// </summary>
    /// <returns></returns>
    public static (bool, string) GetRunningDb(string dbType)
    {

      // Find running MySQL database
      var runningDb = AppSettings.Instance.AllServices
          .Where(service => service.ServiceName == dbType);


      if (runningDb == null || runningDb.Count() == 0)
        return (false, "");

      ServiceItemModel runningDbItem = null;
      foreach (var dbItem in runningDb)
      {
        // The first service that reports Running wins. When several instances of the same type
        // run, the order of AllServices decides which one is used.
        if (ServiceManager.GetServiceStatus(dbItem.DisplayName) == ServiceStatus.Running)
        {
          runningDbItem = dbItem;
          break; // Exit the loop once the first running service is found
        }
      }
      if (runningDbItem == null)
        return (false, "");

      // the server's config model as JSON (what the callers deserialize); without a saved one, the started server's
      // port and the root account its first start sets up
      string? config = DatabaseHelper.GetSettingValueByName($"{dbType}{VelraNoMigration.PathLayout.VersionSegment}{runningDbItem.MajorVersion}_config");
      // The settings key is dbType + VersionSegment + MajorVersion + "_config". The fallback model
      // points at Localhost on the default port for the service's display name.
      return (true, !string.IsNullOrEmpty(config) ? config : JsonSerializer.Serialize(new MySQLConfigModel(dbType, runningDbItem.MajorVersion) { BindAddress = VelraNoMigration.HostNames.Localhost, Port = $"{ServiceManager.GetDefaultPort(runningDbItem.DisplayName)}", RootUser = "root", RootPassword = "CHANGE_ME" }));
    }

    /// <summary>
    /// Get all databases
    /// </summary>
    /// <returns></returns>
    public List<string> GetAllDatabase()
    {
      using (var process = new Process())
      {
        var psi = new ProcessStartInfo
        {
          FileName = this._mysqlPath,
          UseShellExecute = false,
          CreateNoWindow = true,
          RedirectStandardError = true,
          RedirectStandardOutput = true,
          StandardOutputEncoding = System.Text.Encoding.UTF8,
        };

        AppendMysqlAuthArguments(psi, this._configModel);
        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlBatch);
        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlExecute);
        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlShowDbs);

        process.StartInfo = psi;
        process.Start();

        // Both streams are read to the end before WaitForExit. Waiting first could block once the
        // child fills a redirected pipe.
        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();

        if (process.ExitCode != 0)
        {
          DebugLog.Log($"SHOW DATABASES ({_dbType}) exit {process.ExitCode}: {error}",
            "MySqlBackupHelper.GetAllDatabase", "E");
          // Null means the query failed. An empty list means it succeeded but nothing was
          // selectable, so callers must tell the two apart.
          return null;
        }

        return ParseDatabaseListOutput(output);
      }
    }

    /// <summary>
    /// Backs up SPECIFIED databases by their names.
    /// </summary>
    /// <param name="nameList">List of database names</param>
    /// <returns></returns>
    public bool BackupByDatabaseName(List<string> nameList)
    {
      // A missing config, or a null or empty list, returns false before any directory or file is
      // touched.
      if (this._configModel == null || nameList == null || nameList.Count() == 0)
        return false;

      // Make sure we have completed the repair and path migration, otherwise we may get the wrong path
      var backupBase = BackupPathResolver.ResolveBackupBaseDir();
      var backupDir = BackupPathResolver.ResolveCategoryDir(backupBase, this._dbType);
      if (!Directory.Exists(backupDir))
        Directory.CreateDirectory(backupDir);

      // e.g: D:/VelraNo/backup/mysql_20230814xxxx_8.0.sql
      var outputPath = Path.Combine(backupDir, $"{this._dbType}{VelraNoMigration.CommandArgs.BackupFileDate}{DateTime.Now.Ticks}{VelraNoMigration.PathLayout.VersionSeparator}{this._configModel.DbServerVersion}{VelraNoMigration.CommandArgs.BackupFileExt}");

      using (var process = new Process())
      {
        var psi = new ProcessStartInfo
        {
          FileName = this._mysqlAdminPath,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          StandardOutputEncoding = System.Text.Encoding.UTF8,
          RedirectStandardError = true,
          CreateNoWindow = true,
        };

        AppendMysqlAuthArguments(psi, this._configModel);

        psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlDump);
        // Names are filtered again, so blanks and hidden schemas never reach the dump even if a
        // caller passes them. If every name is dropped, the dump runs with no database arguments.
        var filteredNames = FilterSelectableDatabases(nameList);
        foreach (var databaseName in filteredNames)
        {
          psi.ArgumentList.Add(databaseName);
        }

        process.StartInfo = psi;
        process.Start();

        string output = process.StandardOutput.ReadToEnd();
        string error = process.StandardError.ReadToEnd();

        // FileMode.Create truncates any existing file. The whole dump is held in memory as one
        // string before it is written.
        using (FileStream fs = new FileStream(outputPath, FileMode.Create))
        using (StreamWriter writer = new StreamWriter(fs))
        {
          writer.Write(output);
        }

        process.WaitForExit();

        if (process.ExitCode != 0)
        {
          DebugLog.Log($"BackupByDatabaseName ({_dbType}) exit {process.ExitCode}: {error}",
            "MySqlBackupHelper.BackupByDatabaseName", "E");
          return false;
        }

        // The sidecar is written only after a zero exit code.
        BackupPathResolver.WriteSidecar(outputPath, this._dbType, this._dbType);
        return true;
      }
    }

    /// <summary>
    /// Appends the host, port, user and password arguments.
    /// The password is passed as a single argv element (not shell-interpolated),
    /// immediately following its flag without a space.
    /// </summary>
    /// <param name="psi">Process start info used to launch the MySQL client/admin process.</param>
    /// <param name="configModel">MySQL configuration containing host, port, username and password.</param>
    private static void AppendMysqlAuthArguments(ProcessStartInfo psi, MySQLConfigModel configModel)
    {
      // The order is host, port, user, then password. A null configModel throws here through
      // Port.ToString(). A null password leaves the bare flag.
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlHost);
      psi.ArgumentList.Add(configModel.BindAddress ?? "");
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlPort);
      psi.ArgumentList.Add(configModel.Port.ToString());
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlUser);
      psi.ArgumentList.Add(configModel.RootUser ?? "");
      // -p<password> WITHOUT a separating space.
      psi.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlPasswordFlag + configModel.RootPassword);
    }

    /// <summary>
    /// Normalizes raw database names while preserving user-visible schemas such as mysql.
    /// </summary>
    /// <param name="output">Raw database name list.</param>
    /// <returns>Cleaned database name list.</returns>
    public static List<string> ParseDatabaseListOutput(string output)
    {
      if (string.IsNullOrEmpty(output))
        return new List<string>();

      // Splitting on both CR and LF leaves an empty entry between them for CRLF output;
      // RemoveEmptyEntries drops it.
      string[] rawNames = output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      return FilterSelectableDatabases(rawNames);
    }

    /// <summary>
    /// Trims database names and drops empty entries and hidden system schemas.
    /// </summary>
    /// <param name="rawNames">Raw database names returned by the server.</param>
    /// <returns>Normalized database names.</returns>
    public static List<string> FilterSelectableDatabases(IEnumerable<string> rawNames)
    {
      if (rawNames == null)
        return new List<string>();

      // The hidden-schema match ignores case, so INFORMATION_SCHEMA is dropped too, while mysql
      // stays. Input order and duplicates are preserved.
      return rawNames
        .Select(name => (name ?? string.Empty).Trim())
        .Where(name => !string.IsNullOrWhiteSpace(name))
        .Where(name => !_hiddenSchemas.Contains(name, StringComparer.OrdinalIgnoreCase))
        .ToList();
    }

    /// <summary>
    /// Quotes a MySQL identifier with backticks and escapes embedded backticks.
    /// </summary>
    /// <param name="name">Identifier to quote.</param>
    /// <returns>Quoted identifier.</returns>
    public static string QuoteMySqlIdentifier(string name)
    {
      // Example: a`b becomes `a``b`, and null becomes an empty quoted identifier.
      return $"`{(name ?? string.Empty).Replace("`", "``")}`";
    }

    /// <summary>
    /// Escapes a string literal for SQL statements passed through mysql.exe.
    /// </summary>
    /// <param name="value">Value to escape.</param>
    /// <returns>Escaped SQL string body.</returns>
    public static string EscapeMySqlStringLiteral(string value)
    {
      // Backslashes are doubled first, so backslashes added by the later replacements are not
      // doubled again. Example: O'Brien becomes O''Brien, and a newline becomes the two characters
      // \n.
      return (value ?? string.Empty)
        .Replace(@"\", @"\\")
        .Replace("'", "''")
        .Replace(VelraNoMigration.PathLayout.VersionSeparator, @"\" + VelraNoMigration.PathLayout.VersionSeparator)
        .Replace("\n", @"\n");
    }

    /// <summary>
    /// Extracts every USE / CREATE DATABASE target from a MySQL dump (full scan).
    /// </summary>
    /// <param name="backupFilePath">Path of the sql backup file</param>
    /// <returns>All distinct target database names, or null on failure</returns>
    public List<string> ExtractAllDatabaseNames(string backupFilePath)
    {
      // The HashSet drops duplicates case-sensitively, and the returned order need not follow the
      // file.
      var names = new HashSet<string>();

      if (!File.Exists(backupFilePath))
      {
        DebugLog.Log($"Backup file does not exist: {backupFilePath}",
          "MySqlBackupHelper.ExtractAllDatabaseNames", "E");
        return null;
      }

      // USE must start the line, apart from whitespace. Names are captured only as far as the
      // first character outside [A-Za-z0-9_$], so a name like my-db yields my.
      Regex useRegex = new Regex(@"^\s*USE\s+`?([a-zA-Z0-9_$]+)`?", RegexOptions.IgnoreCase);
      // CREATE may appear anywhere on a line, with an optional TABLESPACE word and either DATABASE
      // or SCHEMA.
      Regex createRegex = new Regex(@"\bCREATE\s+(?:TABLESPACE\s+)?(?:DATABASE|SCHEMA)\s+`?([a-zA-Z0-9_$]+)`?", RegexOptions.IgnoreCase);

      using (var reader = new StreamReader(backupFilePath))
      {
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          Match useMatch = useRegex.Match(line);
          if (useMatch.Success)
            names.Add(useMatch.Groups[1].Value);

          Match createMatch = createRegex.Match(line);
          if (createMatch.Success)
            names.Add(createMatch.Groups[1].Value);
        }
      }

      return new List<string>(names);
    }

    /// <summary>
    /// Restore all target databases contained in a mysql backup file
    /// </summary>
    /// <param name="backupFilePath">Path of the backup file</param>
    /// <param name="restoredDatabases">Gets back the names of the restored databases</param>
    /// <returns>True if succeed, False otherwise</returns>
    public bool RestoreMultipleDatabases(string backupFilePath, out List<string> restoredDatabases)
    {
      restoredDatabases = new List<string>();

      if (!File.Exists(backupFilePath))
      {
        DebugLog.Log($"Backup file does not exist: {backupFilePath}",
          "MySqlBackupHelper.RestoreMultipleDatabases", "E");
        return false;
      }

      // Without the client executable the restore returns false and logs nothing.
      if (!File.Exists(_mysqlPath))
        return false;

      try
      {
        List<string> databaseNames = ExtractAllDatabaseNames(backupFilePath);
        if (databaseNames.Count == 0)
          return false;

        foreach (string dbName in databaseNames)
          Console.WriteLine($"[MySqlBackupHelper] Parsed target database from backup: {dbName}");

        foreach (string dbName in databaseNames)
        {
          // A database counts only if it already exists or was just created. A failure is logged
          // and skipped, but the restore below still runs.
          if (!CheckDatabaseExists(dbName) && !CreateDatabase(dbName))
          {
            DebugLog.Log($"Unable to ensure database exists: {dbName}",
              "MySqlBackupHelper.RestoreMultipleDatabases", "E");
            continue;
          }

          restoredDatabases.Add(dbName);
        }

        var restoreConfigModel = this._configModel;
        var restoreProcessStartInfo = new ProcessStartInfo
        {
          FileName = _mysqlPath,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true,
          CreateNoWindow = true,
        };

        AppendMysqlAuthArguments(restoreProcessStartInfo, restoreConfigModel);

        restoreProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.FileFlag);
        restoreProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlExecute);
        // The whole file is replayed once, in a single client run through the MysqlSource command,
        // for all databases.
        restoreProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlSource + backupFilePath);

        using (var process = Process.Start(restoreProcessStartInfo))
        {
          if (process == null)
            return false;

          // Asynchronous reads keep both pipes drained while WaitForExit blocks. The output goes
          // only to the debugger.
          process.OutputDataReceived += (sender, e) =>
          {
            if (!string.IsNullOrEmpty(e.Data))
              Debug.WriteLine($"[MySqlBackupHelper][Restore MySQL] OUT: {e.Data}");
          };
          process.ErrorDataReceived += (sender, e) =>
          {
            if (!string.IsNullOrEmpty(e.Data))
              Debug.WriteLine($"[MySqlBackupHelper][Restore MySQL] ERR: {e.Data}");
          };
          process.BeginOutputReadLine();
          process.BeginErrorReadLine();

          process.WaitForExit();
          // Success depends only on the exit code. restoredDatabases may already be filled even
          // when this returns false.
          return process.ExitCode == 0;
        }
      }
      catch (Exception ex)
      {
        DebugLog.Log($"Exception occurred: {ex.Message}",
          "MySqlBackupHelper.RestoreMultipleDatabases", "E");
        return false;
      }
    }

    /// <summary>
    /// Check if a database exists via SHOW DATABASES LIKE (with value-escaped pattern).
    /// </summary>
    /// <param name="databaseName">Database name</param>
    /// <returns>True if exists</returns>
    private bool CheckDatabaseExists(string databaseName)
    {
      var checkProcessStartInfo = new ProcessStartInfo
      {
        FileName = _mysqlPath,
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
      };

      AppendMysqlAuthArguments(checkProcessStartInfo, this._configModel);
      checkProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlSilent);
      checkProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlSkipColumnNames);
      checkProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlExecute);
      // The name goes into a string literal, so it is escaped rather than quoted as an identifier.
      checkProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlShowDbLike + EscapeMySqlStringLiteral(databaseName) + VelraNoMigration.CommandArgs.MysqlQuoteEnd);

      using (var process = Process.Start(checkProcessStartInfo))
      {
        if (process == null)
          return false;

        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // The trimmed output must equal the name, ignoring case. If several rows match, the output
        // differs from the name and the result is false.
        return !string.IsNullOrEmpty(output) &&
               output.Trim().Equals(databaseName, StringComparison.OrdinalIgnoreCase);
      }
    }

    /// <summary>
    /// Create a database using a properly backtick-quoted identifier so that
    /// names with hyphens, digits, or reserved words succeed.
    /// </summary>
    /// <param name="databaseName">Database name</param>
    /// <returns>True if succeed</returns>
    private bool CreateDatabase(string databaseName)
    {
      var createProcessStartInfo = new ProcessStartInfo
      {
        FileName = _mysqlPath,
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardError = true,
      };

      AppendMysqlAuthArguments(createProcessStartInfo, this._configModel);
      createProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlExecute);
      createProcessStartInfo.ArgumentList.Add(VelraNoMigration.CommandArgs.MysqlQuoteStart + QuoteMySqlIdentifier(databaseName));

      using (var process = Process.Start(createProcessStartInfo))
      {
        if (process == null)
          return false;

        // Only stderr is redirected, and it is read to the end before waiting, so the failure text
        // can be logged.
        string output = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
          Debug.WriteLine($"[MySqlBackupHelper] CREATE DATABASE failed: {output}");
          return false;
        }
      }

      return true;
    }


  }
}
