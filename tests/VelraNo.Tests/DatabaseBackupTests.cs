using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using MySqlConnector;
using VelraNo.Helpers;
using VelraNo.ConfigHelper;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Utils;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Databases page and Backup page against a MariaDB 10.11 (Debian's mariadbd) started on a free port, and a PostgreSQL 15.</summary>
[Collection("App")]
public class DatabaseBackupTests
{
    [AvaloniaFact]
    public async Task Databases_page_creates_lists_and_drops_a_database_on_running_MariaDB()
    {
        if (!File.Exists("/usr/sbin/mariadbd")) return;
        await WithMariaDb(async (_, _) =>
        {
            var vm = new DatabaseViewModel();
            for (var i = 0; i < 50 && !vm.Databases.Contains("mysql"); i++) { await Task.Delay(200); vm.Refresh(); }
            Assert.Equal("MariaDB 10.11", vm.SelectedServer!.DisplayName);
            Assert.Equal("MariaDB", vm.ServiceName, ignoreCase: true);
            Assert.Contains("mysql", vm.Databases);

            vm.NewDatabaseName = "velrano_test_db";
            vm.CreateDatabaseCommand.Execute(null);
            Assert.Contains("velrano_test_db", vm.Databases);

            vm.SelectedDatabase = "velrano_test_db";
            vm.DropDatabaseCommand.Execute(null);
            Assert.DoesNotContain("velrano_test_db", vm.Databases);
        });
    }

    [AvaloniaFact]
    public async Task Backup_page_dumps_a_MariaDB_database_and_restores_it_and_zips_and_restores_the_config()
    {
        var page = new BackupViewModel();
        Assert.Equal(new[] { "MariaDB", "PostgreSQL", "Redis", "Website", "ExtraTools", "Config" }, page.CategoryMenus.Select(m => m.Title));
        var backupDir = Path.Combine(AppSettings.basePath, "backup");
        if (Directory.Exists(backupDir)) Directory.Delete(backupDir, true);

        // config: etc/ zipped, a removed file comes back on restore
        var marker = Path.Combine(AppSettings.basePath, "etc", "backup-test.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(marker)!);
        File.WriteAllText(marker, "kept");
        var config = new BackupCategoryViewModel();
        config.GetCategoryItem(CategoryTypeFixed.sConfig);
        config.ManualBackup(CategoryTypeFixed.sConfig);
        await Until(() => config.BackupList.Any(b => b.FileName.StartsWith("etc_")));
        File.Delete(marker);
        config.RestoreBackupCommand.Execute(config.BackupList.First(b => b.FileName.StartsWith("etc_")));
        Assert.Equal("kept", File.ReadAllText(marker));
        File.Delete(marker);

        if (File.Exists("/usr/sbin/mariadbd"))
        {
            await WithMariaDb(async (_, _) =>
            {
                var port = ServiceManager.GetDefaultPort("MariaDB 10.11");
                await using var db = new MySqlConnection($"Server=127.0.0.1;Port={port};User ID=root;Password=CHANGE_ME");
                for (var i = 0; db.State != System.Data.ConnectionState.Open; i++)
                {
                    try { await db.OpenAsync(); }
                    catch (MySqlException) when (i < 50) { await Task.Delay(200); }
                }
                await new MySqlCommand("CREATE DATABASE velrano_backup_db; CREATE TABLE velrano_backup_db.t (v INT); INSERT INTO velrano_backup_db.t VALUES (42); CREATE TABLE velrano_backup_db.n (s TEXT); INSERT INTO velrano_backup_db.n VALUES ('we use stray_db here');", db).ExecuteNonQueryAsync();

                var vm = new BackupCategoryViewModel();
                vm.GetCategoryItem(CategoryTypeFixed.sMySql);
                Assert.True(vm.HasRunningDb);
                vm.CategoryItemList.Single(i => i.ItemName == "velrano_backup_db").IsChecked = true;
                vm.ManualBackup(CategoryTypeFixed.sMySql);
                await Until(() => vm.BackupList.Count == 1);
                Assert.Contains(vm.CategoryItemList, i => i.ItemName == "velrano_backup_db");
                var dump = vm.BackupList[0];
                Assert.EndsWith("_10.11.sql", dump.FileName);

                await new MySqlCommand("DROP DATABASE velrano_backup_db", db).ExecuteNonQueryAsync();
                vm.RestoreBackupCommand.Execute(dump);
                Assert.Equal(42, Convert.ToInt32(await new MySqlCommand("SELECT v FROM velrano_backup_db.t", db).ExecuteScalarAsync()));
                // "use stray_db" in a row's text names no database of the dump
                Assert.Null(await new MySqlCommand("SHOW DATABASES LIKE 'stray_db'", db).ExecuteScalarAsync());
                await new MySqlCommand("DROP DATABASE velrano_backup_db", db).ExecuteNonQueryAsync();

                vm.DeleteBackupCommand.Execute(dump);
                Assert.False(File.Exists(dump.FilePath));
                Assert.Empty(vm.BackupList);
            });
        }
        Directory.Delete(backupDir, true);
    }

    // PostgreSQL 15 (Debian's server as the postgres account on a free port, which the page reads from the server's saved
    // settings): two databases backed up into one file, dropped and restored come back with their rows, each once (not into
    // the postgres database)
    [AvaloniaFact]
    public async Task Backup_page_dumps_two_PostgreSQL_databases_and_restores_them_after_a_drop()
    {
        const string bin = "/usr/lib/postgresql/15/bin";
        if (!File.Exists(Path.Combine(bin, "postgres"))) return;
        StartDatabase();
        var port = FreePort();
        var dir = Directory.CreateTempSubdirectory("velrano-pg").FullName;
        File.SetUnixFileMode(dir, (UnixFileMode)0x1FF);
        var data = Path.Combine(dir, "data");
        (int Code, string Output) Pg(string tool, params string[] args) => Environment.UserName == "root"
            ? Run("runuser", ["-u", "postgres", "--", Path.Combine(bin, tool), .. args]) : Run(Path.Combine(bin, tool), args);
        string Psql(string db, string sql) => Run("/usr/bin/psql", "-h", "127.0.0.1", "-p", $"{port}", "-U", "postgres", "-d", db, "-Atc", sql).Output.Trim();
        Assert.Equal(0, Pg("initdb", "-D", data, "-A", "trust", "-U", "postgres").Code);
        Assert.Equal(0, Pg("pg_ctl", "-D", data, "-l", Path.Combine(dir, "log"), "-w", "-o", $"-p {port} -k {dir} -c listen_addresses=127.0.0.1", "start").Code);
        DatabaseHelper.UpsertSettingByKeyName("postgresql_15_config", JsonSerializer.Serialize(new PostgreSQLConfigModel("15") { Port = $"{port}" }));
        var backups = Path.Combine(AppSettings.basePath, "backup", "postgresql");
        if (Directory.Exists(backups)) Directory.Delete(backups, true);
        var row = AppSettings.Instance.AllServices.First(s => s.DisplayName == "PostgreSQL 15");
        var (installed, enabled) = (row.IsInstalled, row.IsEnabled);
        (row.IsInstalled, row.IsEnabled) = (true, true); // the backup reads installed, enabled rows
        try
        {
            string[] databases = ["pg_gamma", "pg_alpha"];
            var vm = new BackupCategoryViewModel();
            foreach (var db in databases)
            {
                Psql("postgres", $"CREATE DATABASE {db}");
                Psql(db, $"CREATE TABLE t (v TEXT); INSERT INTO t VALUES ('{db}')");
            }
            vm.GetCategoryItem(CategoryTypeFixed.sPostgreSql);
            foreach (var item in vm.CategoryItemList.Where(i => databases.Contains(i.ItemName))) item.IsChecked = true;
            vm.ManualBackup(CategoryTypeFixed.sPostgreSql);
            await Until(() => vm.BackupList.Count == 1);

            foreach (var db in databases) Psql("postgres", $"DROP DATABASE {db}");
            vm.RestoreBackupCommand.Execute(vm.BackupList[0]);
            foreach (var db in databases) Assert.Equal(db, Psql(db, "SELECT string_agg(v, ',') FROM t"));
            Assert.Equal("0", Psql("postgres", "SELECT count(*) FROM pg_tables WHERE schemaname = 'public'"));
            vm.DeleteBackupCommand.Execute(vm.BackupList[0]);
        }
        finally
        {
            (row.IsInstalled, row.IsEnabled) = (installed, enabled);
            Pg("pg_ctl", "-D", data, "-m", "fast", "-w", "stop");
            Sql("DELETE FROM global_configs WHERE name = 'postgresql_15_config'");
            Directory.Delete(dir, true);
        }
    }

    // Backup → Settings: the frame shows Save and Reset without a service of its own; Save stores backup_conf_data, which a
    // new page (as after a restart) reads; Reset puts the stored schedule back into the shown page
    [AvaloniaFact]
    public void Backup_settings_are_saved_from_the_frame_and_read_back()
    {
        StartDatabase();
        var page = new BackupViewModel();
        var window = new Window { Content = new BackupView { DataContext = page } };
        window.Show();
        Button Toolbar(string name) => window.GetVisualDescendants().OfType<EditConfigView>().Single()
            .GetVisualDescendants().OfType<Button>().Single(b => b.IsEffectivelyVisible && Equals(b.Content, name));
        try
        {
            var settings = Assert.IsType<BackupSettingsViewModel>(page.CurrentPage);
            settings.Model.BackupFrequency = "Weekly";
            settings.Model.FrequencyTime = "04:15";
            Toolbar("Save").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Equal(("Weekly", "04:15"), (new BackupSettingsViewModel().Model.BackupFrequency, new BackupSettingsViewModel().Model.FrequencyTime));

            settings.Model.BackupFrequency = "Daily";
            settings.Model.FrequencyTime = "06:00";
            Toolbar("Reset").Command!.Execute(null);
            window.UpdateLayout();
            Assert.Equal(("Weekly", "04:15"), (settings.Model.BackupFrequency, settings.Model.FrequencyTime));
        }
        finally
        {
            Sql($"DELETE FROM global_configs WHERE name = '{BackupPathResolver.SettingName}'");
            window.Close();
        }
    }

    private static void Sql(string sql)
    {
        using var connection = DatabaseHelper.CreateConnection();
        connection.Open();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    private static string? Scalar(string sql)
    {
        using var connection = DatabaseHelper.CreateConnection();
        connection.Open();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar()?.ToString();
    }

    // a database stamped at schema 18 (an old one with its phpCliVersions table) is brought to 19 at start; without that
    // table Migration_018's step fails: the backup taken before is restored and the version stays
    [AvaloniaFact]
    public void An_old_schema_is_migrated_at_start_and_a_failing_step_restores_the_backup()
    {
        var app = (App)Avalonia.Application.Current!;
        Assert.Equal(19, MigrationSystemV3.GetLatestSchemaVersionFromCode());
        var backups = Path.Combine(AppContext.BaseDirectory, "app", "backup", "migration");
        string[] Fulls() => Directory.Exists(backups) ? Directory.GetDirectories(backups, "full_*") : [];
        var before = Fulls();
        try
        {
            // an installed database (its setup wizard marked it) of the older schema
            Sql("INSERT OR IGNORE INTO app_metadata (Key, Value) VALUES ('IsInitialized', 'True'); DROP TABLE IF EXISTS phpCliVersions; DROP TABLE IF EXISTS MigrationHistory;");
            DatabaseHelper.SetDatabaseSchemaVersion(18);
            Assert.True(app.StartAppDatabase());
            Assert.Equal(18, DatabaseHelper.GetDatabaseSchemaVersion());
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM MigrationHistory WHERE MigrationId = '018'"));
            Assert.Single(Fulls().Except(before));

            Sql("CREATE TABLE phpCliVersions (name TEXT, binDir TEXT);");
            Assert.True(app.StartAppDatabase());
            Assert.Equal(19, DatabaseHelper.GetDatabaseSchemaVersion());
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM MigrationHistory WHERE MigrationId = '018' AND Status = 'Success'"));
            Assert.Equal(2, Fulls().Except(before).Count());
        }
        finally
        {
            Sql("DROP TABLE IF EXISTS phpCliVersions; DELETE FROM app_metadata WHERE Key = 'IsInitialized';");
            DatabaseHelper.SetDatabaseSchemaVersion(19);
            foreach (var dir in Fulls().Except(before)) { Directory.Delete(dir, true); File.Delete(dir + ".json"); }
        }
    }
}
