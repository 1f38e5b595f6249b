using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MySqlConnector;
using Npgsql;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

/// <summary>
/// Databases page (DatabaseView): the running MariaDB/MySQL and PostgreSQL servers, their databases, create and drop.
/// ServiceName is what DatabaseView's buttons open on the Services page (the server's settings page).
/// </summary>
public partial class DatabaseViewModel : ViewModelBase
{
    private static readonly string[] _sqlServices = { "mariadb", "mysql", "postgresql" };

    // running database servers (display name, e.g. "MariaDB 10.11")
    public ObservableCollection<ServiceItemModel> Servers { get; } = new();

    public ObservableCollection<string> Databases { get; } = new();

    [ObservableProperty] private ServiceItemModel? _selectedServer;
    [ObservableProperty] private string _serviceName = string.Empty;
    [ObservableProperty] private string? _selectedDatabase;
    [ObservableProperty] private string _newDatabaseName = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    public DatabaseViewModel()
    {
        Refresh();
    }

    partial void OnSelectedServerChanged(ServiceItemModel? value)
    {
        // the Services page sub-menu title of the server ("MariaDB", "PostgreSQL"); DatabaseView maps MySQL to "MySQL"
        ServiceName = value?.DisplayName.Split(' ')[0] ?? string.Empty;
        LoadDatabases();
    }

    [RelayCommand]
    public void Refresh()
    {
        var selected = SelectedServer?.DisplayName;
        Servers.Clear();
        foreach (var s in AppSettings.Instance.AllServices.Where(s => _sqlServices.Contains(s.ServiceName.ToLowerInvariant())))
        {
            if (ServiceManager.GetServiceStatus(s.DisplayName) == ServiceStatus.Running)
                Servers.Add(s);
        }
        SelectedServer = Servers.FirstOrDefault(s => s.DisplayName == selected) ?? Servers.FirstOrDefault();
        if (SelectedServer == null)
        {
            Databases.Clear();
            Message = LanguageManager.GetTranslatedText("Database.NoRunningServer");
        }
    }

    [RelayCommand]
    public void CreateDatabase()
    {
        var name = NewDatabaseName?.Trim();
        if (SelectedServer == null || string.IsNullOrEmpty(name))
            return;
        Execute(IsPostgres ? $"CREATE DATABASE \"{name.Replace("\"", "\"\"")}\"" : $"CREATE DATABASE {$"`{name.Replace("`", "``")}`"}");
        NewDatabaseName = string.Empty;
        var message = Message;
        LoadDatabases();
        if (message.Length > 0) Message = message; // the action's error stays readable after the reload
    }

    [RelayCommand]
    public void DropDatabase()
    {
        var name = SelectedDatabase;
        if (SelectedServer == null || string.IsNullOrEmpty(name))
            return;
        Execute(IsPostgres ? $"DROP DATABASE \"{name.Replace("\"", "\"\"")}\"" : $"DROP DATABASE {$"`{name.Replace("`", "``")}`"}");
        var message = Message;
        LoadDatabases();
        if (message.Length > 0) Message = message;
    }

    private bool IsPostgres => string.Equals(SelectedServer?.ServiceName, "postgresql", StringComparison.OrdinalIgnoreCase);

    private void LoadDatabases()
    {
        Databases.Clear();
        if (SelectedServer == null)
            return;
        var sql = IsPostgres
            ? "SELECT datname FROM pg_database WHERE NOT datistemplate ORDER BY datname"
            : "SHOW DATABASES";
        foreach (var name in Execute(sql))
            Databases.Add(name);
    }

    // runs one statement on the selected server and returns the first column of its rows
    private List<string> Execute(string sql)
    {
        var rows = new List<string>();
        var server = SelectedServer!;
        var port = ServiceManager.GetDefaultPort(server.DisplayName);
        var raw = DatabaseHelper.GetSettingValueByName($"{server.ServiceName.ToLower()}_{server.MajorVersion}_config");
        try
        {
            if (IsPostgres)
            {
                var cfg = DatabaseService.Load(raw, () => new PostgreSQLConfigModel(server.MajorVersion));
                using var conn = new NpgsqlConnection($"Host=127.0.0.1;Port={port ?? 5432};Username={DatabaseService.Or(cfg.RootUser, "postgres")};Password={cfg.RootPassword};Database=postgres");
                conn.Open();
                using var cmd = new NpgsqlCommand(sql, conn);
                using var reader = cmd.ExecuteReader();
                while (reader.Read()) rows.Add(reader.GetString(0));
            }
            else
            {
                var cfg = DatabaseService.Load(raw, () => new MySQLConfigModel(server.ServiceName, server.MajorVersion));
                using var conn = new MySqlConnection($"Server=127.0.0.1;Port={port ?? 3306};User ID={DatabaseService.Or(cfg.RootUser, "root")};Password={DatabaseService.Or(cfg.RootPassword, "CHANGE_ME")}");
                conn.Open();
                using var cmd = new MySqlCommand(sql, conn);
                using var reader = cmd.ExecuteReader();
                while (reader.Read()) rows.Add(reader.GetString(0));
            }
            Message = string.Empty;
        }
        catch (Exception ex)
        {
            DebugLog.Log($"DatabaseViewModel: {sql} on {server.DisplayName}: {ex.Message}");
            Message = ex.Message;
        }
        return rows;
    }
}
