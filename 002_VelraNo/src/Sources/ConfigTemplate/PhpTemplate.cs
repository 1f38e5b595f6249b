/*
 * Produces the text of a php-fpm configuration for one server and PHP version, and returns it as a
 * ConfigFile. The single static method appends lines to a StringBuilder in order. Every filesystem
 * path it writes is AppSettings.basePath plus a relative suffix passed through
 * PathConvertor.Convert. The inputs majorVersion and version decide the log, pid, socket, template
 * and extension-directory names. serverName and majorVersion decide only where the file is stored.
 */
using System.Text;
using VelraNo.ConfigHelper;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ConfigTemplate;

public class PhpTemplate
{
    /// <summary>
    /// Reads only AppSettings and its arguments, keeps no state, and builds a fresh string on each
    /// call. For example, majorVersion "7.4" and version "7.4.33" give a pid path ending in
    /// /Logs/php7.4-fpm-7.4.33.pid.
    /// </summary>
    public static ConfigFile PhpFpmConfDefaultTemplate(string serverName, string majorVersion, string version)
    {
        var sb = new StringBuilder();
        // These strings are not interpolated, so the {{POOL_NAME}} and {{PHPFPM_MAJORVERSION}}
        // markers are written to the file literally.
        sb.AppendLine("; Start a new pool named '{{POOL_NAME}}'.");
        sb.AppendLine("; the variable $pool can we used in any directive and will be replaced by the");
        sb.AppendLine("; pool name ('www' here)");
        sb.AppendLine("; eg. listen = /tmp/php-cgi-{{PHPFPM_MAJORVERSION}}.sock");
        sb.AppendLine("; Any directive that is not preceded by a pool definition is part of the global");
        sb.AppendLine("; configuration.");
        sb.AppendLine("");

        // The pid directive must follow this header so that it lands in the global section rather
        // than in a pool.
        sb.AppendLine("[global]");
        sb.AppendLine($"pid = {PathConvertor.Convert(AppSettings.basePath + $"/Logs/php{majorVersion}-fpm-{version}.pid")}");
        sb.AppendLine();

        // No section header follows, so every directive appended after this point belongs to the
        // www pool.
        sb.AppendLine("[www]");
        // The socket name uses the full version, which keeps pools for different patch releases on
        // separate sockets.
        sb.AppendLine($"listen = {PathConvertor.Convert(AppSettings.basePath + $"/Cache/php-cgi-{version}.sock")}");

        sb.AppendLine("");
        sb.AppendLine("; Unix user/group of processes");
        sb.AppendLine("");
        sb.AppendLine("; if we are on OpenBSD, use the acl file for authorization");

        sb.AppendLine($"access.log = {PathConvertor.Convert(AppSettings.basePath + $"/Logs/php{majorVersion}-{version}-access.log")}");
        sb.AppendLine($"slowlog = {PathConvertor.Convert(AppSettings.basePath + $"/Logs/php{majorVersion}-{version}-slow.log")}");
        sb.AppendLine("request_slowlog_timeout = 0");
        sb.AppendLine("");
        // With start_servers equal to max_children, the pool starts at its child limit. The
        // spare-server bounds, 16 to 64, then govern how idle children are trimmed.
        sb.AppendLine("pm = dynamic");
        sb.AppendLine("pm.max_children = 128");
        sb.AppendLine("pm.start_servers = 128");
        sb.AppendLine("pm.min_spare_servers = 16");
        sb.AppendLine("pm.max_spare_servers = 64");

        sb.AppendLine("");
        sb.AppendLine("; Relative path can be used.");

        sb.AppendLine("; This directive accepts either a path to a file or a syslog facility (ie syslog:facility).");

        sb.AppendLine("; the values: 'ond, release, debug'.");

        sb.AppendLine("; Relative path can also be used.");
        // This log name uses only majorVersion, so different full versions sharing a major version
        // write to the same file.
        sb.AppendLine($"error_log = {PathConvertor.Convert(AppSettings.basePath + $"/Logs/php{majorVersion}-fpm-error.log")}");
        sb.AppendLine("log_level = notice");
        sb.AppendLine("log_limit = 4096");
        sb.AppendLine("");
        sb.AppendLine("; health checking for FPM pool");

        sb.AppendLine("; Undefined vars are replaced by any matching environment variables. Use $$ for");
        sb.AppendLine("; string is empty. '$$' for a '$'.");

        sb.AppendLine("; Added keys do not overwrite user-specified environment variables.");
        // php-fpm fills in $HOSTNAME from the environment when it reads the file. The program does
        // not substitute it.
        sb.AppendLine("env[HOSTNAME] = $HOSTNAME");
        sb.AppendLine("; We advise against using the prefix '_ENV_' because it may conflict with other");
        sb.AppendLine("; PHP extensions.");

        sb.AppendLine("");
        sb.AppendLine("; Additional php.ini defines, specific to this pool of workers.  These settings");
        sb.AppendLine("; overwrite the values previously defined in the php.ini. The directives are the");
        sb.AppendLine("; same as the PHP SAPI:");

        sb.AppendLine("; These directives are used by zlib, libxml and libxslt and are incompatible with");
        sb.AppendLine("; the php_value/php_flag directives found below.");
        sb.AppendLine("; These directives can be used to override the php.ini setting.");

        sb.AppendLine("");
        sb.AppendLine("; UPDATE PATCH SECTION");
        sb.AppendLine("");
        sb.AppendLine("");
        // Dots are removed only here, so majorVersion "7.4" gives the document root www/php74,
        // while log names keep "7.4".
        sb.AppendLine("php_admin_value[doc_root]=" + PathConvertor.Convert(AppSettings.basePath + "/www/php" + majorVersion.Replace(".", "")));
        sb.AppendLine("");
        sb.AppendLine("");
        sb.AppendLine("; Allows a pool to consider the process recycled, when it gets recycled by any");

        sb.AppendLine("; reasons, or dies by itself. When specified, this has no effect on php core, it");
        sb.AppendLine("; is usually used by debugging extensions instead, like valgrind or strace, to");

        // This differs from the line-52 error_log: it sets PHP's own error_log setting for scripts
        // in the pool.
        sb.AppendLine($"php_admin_value[error_log] = {PathConvertor.Convert(AppSettings.basePath + $"/Logs/php-{majorVersion}-error_log")}");
        sb.AppendLine("php_admin_flag[log_errors] = On");

        sb.AppendLine("; Set session path to a directory owned by process user");
        sb.AppendLine($"php_value[session.save_handler] = files");
        sb.AppendLine($"php_value[session.save_path]    = {PathConvertor.Convert(AppSettings.basePath + $"/Cache/sessions")}");
        sb.AppendLine($"php_value[soap.wsdl_cache_dir]  = {PathConvertor.Convert(AppSettings.basePath + $"/Cache/wsdlcache")}");

        sb.AppendLine("");


        // Points to a per-version template under php/conf. It is emitted below as the first
        // extra_files entry.
        var tmpPhpIni = PathConvertor.Convert(AppSettings.basePath + $"/php/conf/php-{majorVersion}-{version}.tpl");
        var extrasFilesStr = "extra_files[]=" + tmpPhpIni;
        
        // The trailing slash is part of the suffix before conversion, so the extension directory
        // is written ending in a separator.
        sb.AppendLine($"php_admin_value[extension_dir]={PathConvertor.Convert(AppSettings.basePath + $"/php/lib/php/extensions/{version}/")}");
        sb.AppendLine($"{extrasFilesStr}");
        // The info-file entries below are fixed, so every generated config lists the same php56 to
        // php74 and tool directories whatever version is passed.
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/php56/public/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/php70/public/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/php71/public/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/php72/public/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/php73/public/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/php74/public/velrano.info.php")}");
        sb.AppendLine("");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/mailpit/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/adminer/public/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/phpmyadmin/velrano.info.php")}");
        sb.AppendLine($"extra_files[]={PathConvertor.Convert(AppSettings.basePath + $"/www/pgadmin4/velrano.info.php")}");

        // Adds one blank line at the end, on top of the newline the last AppendLine already wrote.
        sb.Append(Environment.NewLine);

        // FilePath is built with Path.Combine from the raw basePath, without
        // PathConvertor.Convert, and the file name is kept in a separate property.
        return new ConfigFile()
        {
            FileName = "php-fpm.conf",
            FilePath = Path.Combine(AppSettings.basePath, AppSettings.siteBaseDir, serverName, majorVersion),
            FileContent = sb.ToString()
        };
    }
}
