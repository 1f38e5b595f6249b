/*
 * Builds, in memory, the text of a PHP-FPM configuration file for one server and PHP version, then
 * wraps it with its target name and folder in a ConfigFile. The single static method appends a
 * fixed sequence of lines to a StringBuilder. It puts version-dependent log paths and a dot-free
 * version number into a few of those lines, then computes the folder from AppSettings.basePath,
 * the server name and the major version. Nothing is read from or written to disk here; the caller
 * gets the ConfigFile and decides what to do with it. AppSettings.basePath is read on every call,
 * so a change to it affects later results.
 */
namespace VelraNo.ConfigTemplate;

using System;
using System.IO;
using System.Text;
using VelraNo.ConfigHelper;
using VelraNo.Services;
using VelraNo.Utils;

/// <summary>
/// Holds no state, and its only member is static, so no instance is needed to use it.
/// </summary>
public class PhpTemplate
{
    #region PHP-FPM Config

    /// <summary>
    /// serverName only shapes the output folder and never appears in the content, version only
    /// names the log files, and majorVersion does both. A null version becomes empty inside the
    /// paths, giving names like php-fpm-.slow.log. A null majorVersion throws
    /// NullReferenceException at the Replace call, and a null serverName throws
    /// ArgumentNullException from Path.Combine.
    /// </summary>
    public static ConfigFile PhpFpmDotDTemplate(string serverName, string majorVersion, string version)
    {
        // Lines come out in exactly the order of the AppendLine calls below, each ended by
        // Environment.NewLine, so line endings follow the host platform. Keys appended more than
        // once stay repeated, because nothing here removes duplicates.
        var content = new StringBuilder();
        // The triple-quoted raw string literals keep the backslash before # as a literal character
        // rather than treating it as an escape.
        content.AppendLine("""listen.owner_\#PLACEHOLDER""");
        content.AppendLine("""listen.group_\#PLACEHOLDER""");
        content.AppendLine("""listen.mode_\#PLACEHOLDER""");
        content.AppendLine("""listen.allowed_clients_\#PLACEHOLDER""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""group_\#PLACEHOLDER""");
        content.AppendLine("""listen.backlog_\#PLACEHOLDER""");
        content.AppendLine("""pm_\#PLACEHOLDER""");
        content.AppendLine("""pm.status_path_\#PLACEHOLDER""");
        content.AppendLine("""ping.path_\#PLACEHOLDER""");
        content.AppendLine("""ping.response_\#PLACEHOLDER""");
        content.AppendLine("""access.format_\#PLACEHOLDER""");
        content.AppendLine("""structured_logging_\#PLACEHOLDER""");
        content.AppendLine("""access.log_\#PLACEHOLDER""");
        content.AppendLine("""log_on_external_failure_\#PLACEHOLDER""");
        // The slow-log path is built from basePath, majorVersion and version, passed through
        // PathConvertor.Convert, and glued straight onto the end of the line with no separator.
        // For majorVersion "8.2" and version "8.2.10", the unconverted path ends in
        // run/php/8.2/php-fpm-8.2.10.slow.log.
        content.AppendLine("""slowlog_\#PLACEHOLDER""" + VelraNo.Utils.PathConvertor.Convert($"{AppSettings.basePath}/run/php/{majorVersion}/php-fpm-{version}.slow.log"));
        content.AppendLine("""request_slowlog_timeout_\#PLACEHOLDER""");
        content.AppendLine("""rlimit_files_\#PLACEHOLDER""");
        content.AppendLine("""process.priority_\#PLACEHOLDER""");
        content.AppendLine("""catch_workers_output_\#PLACEHOLDER""");
        // Only the major version with every dot stripped is appended here, so "8.2" yields "82"
        // and "10.0" yields "100".
        content.AppendLine("""decorate_workers_output_\#PLACEHOLDER""" + majorVersion.Replace(".", ""));
        content.AppendLine("""request_terminate_timeout_\#PLACEHOLDER""");
        content.AppendLine("""rlimit_core_\#PLACEHOLDER""");
        content.AppendLine("""listen.mode_\#PLACEHOLDER""");
        content.AppendLine("""security.limit_extensions_\#PLACEHOLDER""");
        content.AppendLine("""environment_\#PLACEHOLDER""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""group_\#PLACEHOLDER""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""current_\#PLACEHOLDER""");
        // This line and the include line below are written with nothing after the equals sign.
        content.AppendLine("""prefix = """);
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""include = """);
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""clear_env_\#PLACEHOLDER""");
        content.AppendLine("""security.limit_extensions_\#PLACEHOLDER""");
        content.AppendLine("""encoding_\#PLACEHOLDER""");
        content.AppendLine("""status_path_\#PLACEHOLDER""");
        content.AppendLine("""ping.path_\#PLACEHOLDER""");
        content.AppendLine("""ping.response_\#PLACEHOLDER""");
        content.AppendLine("""process.dumpable_\#PLACEHOLDER""");
        content.AppendLine("""daemonize_\#PLACEHOLDER""");
        content.AppendLine("""request_terminate_timeout_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_flag[log_errors]_\#PLACEHOLDER""");
        content.AppendLine("""slowlog_\#PLACEHOLDER""");
        content.AppendLine("""access.log_\#PLACEHOLDER""");
        content.AppendLine("""access.log_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_value[error_log]_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_flag[log_errors]_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_value[error_log]_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_value[error_log]_\#PLACEHOLDER""");
        content.AppendLine("""request_slowlog_timeout_\#PLACEHOLDER""");
        content.AppendLine("""decorate_workers_output_\#PLACEHOLDER""");
        content.AppendLine("""rlimit_core_\#PLACEHOLDER""");
        content.AppendLine("""process.priority_\#PLACEHOLDER""");
        content.AppendLine("""pm_\#PLACEHOLDER""");
        content.AppendLine("""pm.status_path_\#PLACEHOLDER""");
        content.AppendLine("""pm.max_requests_\#PLACEHOLDER""");
        content.AppendLine("""pm.process_idle_timeout_\#PLACEHOLDER""");
        content.AppendLine("""pm.max_spare_servers_\#PLACEHOLDER""");
        content.AppendLine("""pm.min_spare_servers_\#PLACEHOLDER""");
        content.AppendLine("""pm.start_servers_\#PLACEHOLDER""");
        content.AppendLine("""pm.max_children_\#PLACEHOLDER""");
        content.AppendLine("""rlimit_files_\#PLACEHOLDER""");
        content.AppendLine("""access.format_\#PLACEHOLDER""");
        content.AppendLine("""access.log_\#PLACEHOLDER""");
        content.AppendLine("""log_level_\#PLACEHOLDER""");
        content.AppendLine("""ping.response_\#PLACEHOLDER""");
        content.AppendLine("""ping.path_\#PLACEHOLDER""");
        content.AppendLine("""listen.backlog_\#PLACEHOLDER""");
        content.AppendLine("""listen.owner_\#PLACEHOLDER""");
        content.AppendLine("""listen.group_\#PLACEHOLDER""");
        content.AppendLine("""listen.allowed_clients_\#PLACEHOLDER""");
        content.AppendLine("""listen.mode_\#PLACEHOLDER""");
        content.AppendLine("""process_control_timeout_\#PLACEHOLDER""");
        content.AppendLine("""emergency_restart_threshold_\#PLACEHOLDER""");
        content.AppendLine("""emergency_restart_interval_\#PLACEHOLDER""");
        content.AppendLine("""catch_workers_output_\#PLACEHOLDER""");
        content.AppendLine("""decorate_workers_output_\#PLACEHOLDER""");
        // The section header and the semicolon line after it are emitted as is; in the PHP-FPM ini
        // format, lines starting with a semicolon are read as comments.
        content.AppendLine("""[global]_\#PLACEHOLDER""");
        content.AppendLine("""; Global options used only by php-fpm itself.""");
        content.AppendLine("""structured_logging_\#PLACEHOLDER""");
        // The error log goes to the same per-major-version folder as the slow log and differs only
        // in suffix, for example php-fpm-8.2.10.log instead of php-fpm-8.2.10.slow.log.
        content.AppendLine("""error_log_\#PLACEHOLDER""" + VelraNo.Utils.PathConvertor.Convert($"{AppSettings.basePath}/run/php/{majorVersion}/php-fpm-{version}.log"));
        content.AppendLine("""rlimit_files_\#PLACEHOLDER""");
        content.AppendLine("""accelerated_files_\#PLACEHOLDER""");
        content.AppendLine("""log_buffering_\#PLACEHOLDER""");
        content.AppendLine("""process_control_timeout_\#PLACEHOLDER""");
        content.AppendLine("""process.priority_\#PLACEHOLDER""");
        content.AppendLine("""emergency_restart_interval_\#PLACEHOLDER""");
        content.AppendLine("""emergency_restart_threshold_\#PLACEHOLDER""");
        content.AppendLine("""environment_\#PLACEHOLDER""");
        content.AppendLine("""slowlog_\#PLACEHOLDER""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""group_\#PLACEHOLDER""");
        content.AppendLine("""log_level_\#PLACEHOLDER""");
        content.AppendLine("""env[PATH]_\#PLACEHOLDER""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""env[TMP]_\#PLACEHOLDER""");
        content.AppendLine("""env[TMPDIR]_\#PLACEHOLDER""");
        // This text line, like the similar one after env[TEMP], has no key and no leading
        // semicolon and is copied into the output unchanged.
        content.AppendLine("""告警：""");
        content.AppendLine("""env[TEMP]_\#PLACEHOLDER""");
        content.AppendLine("""其它：""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        content.AppendLine("""group_\#PLACEHOLDER""");
        content.AppendLine("""security.limit_extensions_\#PLACEHOLDER""");
        content.AppendLine("""decorate_workers_output_\#PLACEHOLDER""");
        content.AppendLine("""catch_workers_output_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_value[error_log]_\#PLACEHOLDER""");
        content.AppendLine("""php_admin_flag[log_errors]_\#PLACEHOLDER""");
        // Another bare text line without a key or semicolon, written verbatim.
        content.AppendLine("""white in all environment variables set""");
        content.AppendLine("""env[PATH]_\#PLACEHOLDER""");
        content.AppendLine("""env[TMPDIR]_\#PLACEHOLDER""");
        content.AppendLine("""env[TMP]_\#PLACEHOLDER""");
        content.AppendLine("""env[TEMP]_\#PLACEHOLDER""");
        content.AppendLine("""user_\#PLACEHOLDER""");
        // Both lines start with a semicolon, so they are read as comments, not settings.
        content.AppendLine("""; TCP port     - Host[:Port] or Port alone]""");
        content.AppendLine("""; Unix socket - Host[:Port]""");
        content.AppendLine("""clear_env_\#PLACEHOLDER""");
        content.AppendLine("""listen.mode_\#PLACEHOLDER""");

        // From here on, each setting is preceded by its own semicolon comment line. The blank
        // lines between these pairs exist only in the source and add nothing to the output.
        content.AppendLine("""; The number of requests each child process should execute before respawning.""");
        content.AppendLine("""pm.max_requests_\#PLACEHOLDER""");

        content.AppendLine("""; The process idle timeout (in second).""");
        content.AppendLine("""pm.process_idle_timeout_\#PLACEHOLDER""");

        content.AppendLine("""; The maximum number of spare worker processes.""");
        content.AppendLine("""pm.max_spare_servers_\#PLACEHOLDER""");

        content.AppendLine("""; The minimum number of spare worker processes.""");
        content.AppendLine("""pm.min_spare_servers_\#PLACEHOLDER""");

        content.AppendLine("""; The number of child processes created on startup.""");
        content.AppendLine("""pm.start_servers_\#PLACEHOLDER""");

        content.AppendLine("""; The number of child processes to be created.""");
        content.AppendLine("""pm.max_children_\#PLACEHOLDER""");

        content.AppendLine("""; This variable set the number of children.""");
        content.AppendLine("""pm.process_idle_timeout_\#PLACEHOLDER""");

        content.AppendLine("""; Time in seconds after which the child will reset its short-connection statistics.""");
        content.AppendLine("""max_short_cycle_time_\#PLACEHOLDER""");

        content.AppendLine("""; The number of seconds that free space must be exhausted in order for the share-nothing strategy to free resources.""");
        content.AppendLine("""heal_interval_\#PLACEHOLDER""");

        content.AppendLine("""; Define the time in seconds after which the child sticks to the connection with a given address.""");
        content.AppendLine("""stat_stick_time_\#PLACEHOLDER""");

        content.AppendLine("""; The number of worker processes to keep. The default is *1*.""");
        content.AppendLine("""pm.max_spare_servers_\#PLACEHOLDER""");

        content.AppendLine("""; The slow-request log option allows you to view script traces. Avoid using the value of zero to disable slow-request log.""");
        content.AppendLine("""request_slowlog_timeout_\#PLACEHOLDER""");

        content.AppendLine("""; This option controls which environment variables are made available to this process.""");
        // Unlike the other clear_env lines, this one has a converted path appended, for example
        // php-fpm-8.2.10-fpm.d.log under run/php/8.2.
        content.AppendLine("""clear_env_\#PLACEHOLDER""" + VelraNo.Utils.PathConvertor.Convert($"{AppSettings.basePath}/run/php/{majorVersion}/php-fpm-{version}-fpm.d.log"));

        content.AppendLine("""; Additional php.ini defines, specific to this pool of workers.""");
        content.AppendLine("""php_admin_value[error_log]_\#PLACEHOLDER""");

        content.AppendLine("""; Maximum amount of memory a script may consume.""");
        content.AppendLine("""php_admin_value[memory_limit]_\#PLACEHOLDER""");

        content.AppendLine("""; Handler used to store/retrieve data.""");
        content.AppendLine("""session.save_handler_\#PLACEHOLDER""");

        // FilePath nests serverName and majorVersion between fixed segments. With basePath
        // "/srv/velra", serverName "site1" and majorVersion "8.2", it becomes
        // /srv/velra/conf/php/fpm.d/site1/8.2/fpm.d on Unix. The middle segment keeps its forward
        // slashes as written, and if serverName or majorVersion is an absolute path, Path.Combine
        // drops everything before it. FileName stays php-fpm.conf whatever the inputs.
        var file = new ConfigFile()
        {
            FileName = "php-fpm.conf",
            FilePath = Path.Combine(AppSettings.basePath, "conf/php/fpm.d", serverName, majorVersion, "fpm.d"),
            FileContent = content.ToString(),
        };

        // Each call returns a new ConfigFile, and FileContent is the string produced by ToString,
        // so later calls do not alter it.
        return file;
    }

    #endregion
}
