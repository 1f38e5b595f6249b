using System.Text.Json;
using MySqlConnector;
using Npgsql;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.Services;

/// <summary>
/// Databases on the running MariaDB/MySQL/PostgreSQL server of an engine (the bridge's database calls):
/// connects as the page does (root user and password from the server's saved config, its default port).
/// </summary>
public static class DatabaseService
{
    public static Task<DatabaseListResult> ListDatabasesAsync(string engine) => Task.Run(() =>
    {
        try
        {
            var pg = IsPostgres(engine);
            return DatabaseListResult.Ok(Execute(engine, pg
                ? "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname"
                : "SHOW DATABASES"));
        }
        catch (Exception ex) { return DatabaseListResult.Fail(ex.Message); }
    });

    // without a user (database.create's owner is optional) only the database is made
    public static Task<DatabaseCreateResult> CreateDatabaseAsync(string engine, string name, string? user, string password) => Task.Run(() =>
    {
        if (!DatabaseIdentifierValidator.IsValidIdentifier(name) || (user != null && !DatabaseIdentifierValidator.IsValidIdentifier(user))
            || !DatabaseIdentifierValidator.IsSafePassword(password))
            return DatabaseCreateResult.Fail("invalid database name, user or password");
        try
        {
            if (IsPostgres(engine))
            {
                if (user != null) Execute(engine, $"CREATE USER \"{user}\" WITH PASSWORD '{password}'");
                Execute(engine, $"CREATE DATABASE \"{name}\"" + (user != null ? $" OWNER \"{user}\"" : ""));
            }
            else
            {
                Execute(engine, $"CREATE DATABASE `{name}`");
                if (user == null) return DatabaseCreateResult.Ok;
                Execute(engine, $"CREATE USER '{user}'@'%' IDENTIFIED BY '{password}'");
                Execute(engine, $"GRANT ALL PRIVILEGES ON `{name}`.* TO '{user}'@'%'");
            }
            return DatabaseCreateResult.Ok;
        }
        catch (Exception ex) { return DatabaseCreateResult.Fail(ex.Message); }
    });

    public static Task<DatabasePasswordResult> SetRootPasswordAsync(string engine, string newPassword) => Task.Run(() =>
    {
        if (!DatabaseIdentifierValidator.IsSafePassword(newPassword))
            return DatabasePasswordResult.Fail("invalid password");
        try
        {
            var (server, key, cfg) = Config(engine);
            if (IsPostgres(engine))
            {
                Execute(engine, $"ALTER USER \"{cfg.RootUser}\" WITH PASSWORD '{newPassword}'");
                cfg.Pg!.RootPassword = newPassword;
                DatabaseHelper.UpsertSettingByKeyName(key, JsonSerializer.Serialize(cfg.Pg));
            }
            else
            {
                Execute(engine, $"ALTER USER '{cfg.RootUser}'@'localhost' IDENTIFIED BY '{newPassword}'");
                cfg.My!.RootPassword = newPassword;
                DatabaseHelper.UpsertSettingByKeyName(key, JsonSerializer.Serialize(cfg.My));
            }
            DebugLog.Log($"DatabaseService: root password of {server.DisplayName} changed");
            return DatabasePasswordResult.Ok;
        }
        catch (Exception ex) { return DatabasePasswordResult.Fail(ex.Message); }
    });

    // back to the default password that database.password_reset's reply names, saved like a set one
    public static Task<DatabasePasswordResult> ResetRootPasswordAsync(string engine) =>
        SetRootPasswordAsync(engine, "password");

    private static bool IsPostgres(string engine) => engine.Equals("postgresql", StringComparison.OrdinalIgnoreCase);

    private sealed record Cfg(string RootUser, string RootPassword, MySQLConfigModel? My, PostgreSQLConfigModel? Pg);

    private static (ServiceItemModel server, string key, Cfg cfg) Config(string engine)
    {
        var server = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
            .FirstOrDefault(s => s.ServiceName.Equals(engine, StringComparison.OrdinalIgnoreCase)
                && ServiceManager.GetServiceStatus(s.DisplayName) == ServiceStatus.Running)
            ?? throw new InvalidOperationException($"{engine} is not running");
        var key = $"{server.ServiceName.ToLower()}_{server.MajorVersion}_config";
        var raw = DatabaseHelper.GetSettingValueByName(key);
        if (IsPostgres(engine))
        {
            var pg = Load(raw, () => new PostgreSQLConfigModel(server.MajorVersion));
            return (server, key, new Cfg(Or(pg.RootUser, "postgres"), pg.RootPassword ?? "", null, pg));
        }
        var my = Load(raw, () => new MySQLConfigModel(server.ServiceName, server.MajorVersion));
        return (server, key, new Cfg(Or(my.RootUser, "root"), Or(my.RootPassword, "CHANGE_ME"), my, null));
    }

    // runs one statement and returns the first column of its rows
    private static List<string> Execute(string engine, string sql)
    {
        var (server, _, cfg) = Config(engine);
        var port = ServiceManager.GetDefaultPort(server.DisplayName);
        var rows = new List<string>();
        if (IsPostgres(engine))
        {
            using var conn = new NpgsqlConnection($"Host=127.0.0.1;Port={port ?? 5432};Username={cfg.RootUser};Password={cfg.RootPassword};Database=postgres");
            conn.Open();
            using var reader = new NpgsqlCommand(sql, conn).ExecuteReader();
            while (reader.Read()) rows.Add(reader.GetValue(0)?.ToString() ?? "");
        }
        else
        {
            using var conn = new MySqlConnection($"Server=127.0.0.1;Port={port ?? 3306};User ID={cfg.RootUser};Password={cfg.RootPassword}");
            conn.Open();
            using var reader = new MySqlCommand(sql, conn).ExecuteReader();
            while (reader.Read()) rows.Add(reader.GetValue(0)?.ToString() ?? "");
        }
        return rows;
    }

    internal static T Load<T>(string? json, Func<T> fallback) where T : class
    {
        if (!string.IsNullOrEmpty(json))
        {
            try { return JsonSerializer.Deserialize<T>(json) ?? fallback(); }
            catch (JsonException) { }
        }
        return fallback();
    }

    internal static string Or(string? value, string fallback) => string.IsNullOrEmpty(value) ? fallback : value;
}
