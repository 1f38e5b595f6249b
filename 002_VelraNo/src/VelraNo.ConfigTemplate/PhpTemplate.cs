/*
 * Builds the text of three PHP-related configuration files and returns each as a ConfigFile with a
 * fixed file name and a folder of basePath/servicesDir/serverName/majorVersion, so all three land
 * side by side for one server and major version. Each method fills a StringBuilder line by line
 * and builds its paths by plain string concatenation of AppSettings.basePath,
 * PackageInstaller.productDir and the version arguments before passing them through
 * PathConvertor.Convert. The methods share no state beyond those static settings, so they can be
 * called in any order and nothing is written to disk here.
 */
using System;
using System.IO;
using System.Text;
using VelraNo.ConfigHelper;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ConfigTemplate;

public partial class PhpTemplate
{
    /// <summary>
    /// Produces a key = "value" file whose paths all sit under basePath + productDir +
    /// majorVersion; no full version is taken, so every path stops at the major version folder.
    /// </summary>
    public static ConfigFile DotPearrcTemplate (string serverName, string majorVersion)
    {
        StringBuilder sb = new StringBuilder ();

        // This line ends with AppendLine's platform newline, while every later entry ends with an
        // explicit "\n".
        sb.AppendLine ("directory_separator = \"/\"");

        sb.Append ("open_basedir = ");
        // Concatenation adds no separators, so basePath and productDir must already end in one;
        // with basePath "/opt/v/", productDir "php/" and majorVersion "8" this yields
        // "/opt/v/php/8/" before conversion.
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/") + "\"\n");

        sb.Append ("auto_prepend_file = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/lib/php/prepend.php") + "\"\n");

        sb.Append ("error_log = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/logs/php_error.log") + "\"\n");

        sb.Append ("data_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR/data") + "\"\n");

        sb.Append ("www_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR/www") + "\"\n");

        sb.Append ("cfg_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR/cfg") + "\"\n");

        sb.Append ("ext_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR/ext") + "\"\n");

        sb.Append ("doc_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR/docs") + "\"\n");

        sb.Append ("include_path = ");
        // The value starts with ".:" so the current directory comes first, with a colon separating
        // it from the PEAR library folder.
        sb.Append ("\".:" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR") + "\"\n");

        sb.Append ("test_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/Library/PEAR/tests") + "\"\n");

        sb.Append ("php_bin = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/bin/php") + "\"\n");

        sb.Append ("bin_dir = ");
        sb.Append ("\"" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/bin") + "\"\n");

        // Appended without a newline, so the generated text ends with no line break after the
        // empty php_ini value.
        sb.Append (@"php_ini = """"");

        // Path.Combine inserts separators between the parts, unlike the concatenated paths in the
        // content above.
        var conf = new ConfigFile
        {
            FileName = ".pearrc",
            FilePath = Path.Combine (AppSettings.basePath, PackageInstaller.servicesDir, serverName, majorVersion),
            FileContent = sb.ToString ()
        };
        return conf;
    }

    /// <summary>
    /// Produces a PHP script that returns an array of settings; unlike the .pearrc paths, most
    /// paths here go one level deeper into a majorVersion/version folder.
    /// </summary>
    public static ConfigFile PearConfTemplate (string serverName, string majorVersion, string version)
    {
        StringBuilder sb = new StringBuilder ();

        sb.AppendLine ("<?php");
        sb.AppendLine ("return array (");
        // php_bin, doc_dir and default_cache_dir are relative paths passed through the converter
        // with no base prefix.
        sb.Append ("  'php_bin' => '" + PathConvertor.Convert (@"bin/php") + "',\n");
        // The sess_ and auth_ entries are fixed literals that no argument changes: strings are
        // left empty and the rest are false or plain numbers.
        sb.Append ("  'sess_accounts_github' => ");
        sb.Append ("'',\n");
        sb.Append ("  'sess_api_github' => ");
        sb.Append ("'',\n");
        sb.Append ("  'sess_accounts_facebook' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_capacity_github' => ");
        sb.Append ("50,\n");
        sb.Append ("  'auth_username' => ");
        sb.Append ("'',\n");
        sb.Append ("  'sess_api_facebook' => ");
        sb.Append ("false,\n");
        sb.Append ("  'bin_dir' => ");
        // Verbatim interpolated string; with majorVersion "8" and version "8.2.1" the path before
        // conversion is basePath + productDir + "8/8.2.1/bin".
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/bin") + "',\n");
        sb.Append ("  'data_dir' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR/data") + "',\n");
        sb.Append ("  'test_dir' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR/tests") + "',\n");
        sb.Append ("  'www_dir' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR/www") + "',\n");
        sb.Append ("  'cfg_dir' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR/cfg") + "',\n");
        sb.Append ("  'php_ini' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/php.ini") + "',\n");
        sb.Append ("  'sig_keydir' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR/keys") + "',\n");
        sb.Append ("  'ext_dir' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR/ext") + "',\n");
        sb.Append ("  'include_path' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/Library/PEAR") + "',\n");
        sb.Append ("  'doc_dir' => ");
        sb.Append ("'" + PathConvertor.Convert (@"Library/PEAR/docs") + "',\n");
        sb.Append ("  'default_cache_dir' => ");
        sb.Append ("'" + PathConvertor.Convert (@"Library/PEAR/data") + "',\n");
        sb.Append ("  'error_log' => ");
        sb.Append ("'" + PathConvertor.Convert ($@"{ AppSettings.basePath }{ PackageInstaller.productDir }{ majorVersion }/{ version }/logs/php_error.log") + "',\n");
        sb.Append ("  'sess_accounts_twitter' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_api_twitter' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_capacity_facebook' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_capacity_twitter' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_expiration_facebook' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_expiration_twitter' => ");
        sb.Append ("false,\n");
        sb.Append ("  'sess_expiration_github' => ");
        sb.Append ("86400,\n");
        sb.Append ("  'cache_ttl' => ");
        sb.Append ("7200,\n");
        sb.Append ("  'preferred_mirror' => ");
        sb.Append ("'pear.php.net',\n");
        sb.Append ("  'umask' => ");
        sb.Append ("'0022',\n");
        sb.Append ("  'directory_separator' => ");
        sb.Append ("'/',\n");
        sb.Append ("  'memory_limit' => ");
        // Written as the quoted string '-1', not as a PHP integer.
        sb.Append ("'-1',\n");
        sb.Append ("  'auth_password' => ");
        sb.Append ("false,\n");
        sb.Append ("  'open_basedir' => ");
        // Uses the major version folder rather than the version folder, so this limit spans every
        // version installed under that major version.
        sb.Append ("'" + PathConvertor.Convert (AppSettings.basePath + PackageInstaller.productDir + majorVersion + "/") + "',\n");
        // Closes the array without a trailing newline after the semicolon.
        sb.Append (");");

        var conf = new ConfigFile
        {
            FileName = "pear.conf",
            FilePath = Path.Combine (AppSettings.basePath, PackageInstaller.servicesDir, serverName, majorVersion),
            FileContent = sb.ToString ()
        };
        return conf;
    }

    /// <summary>
    /// Produces an FPM configuration whose runtime paths sit directly under basePath
    /// (tmp/php/majorVersion and log/php) rather than under productDir.
    /// </summary>
    public static ConfigFile PhpFpmConfTemplate (string serverName, string majorVersion)
    {
        StringBuilder sb = new StringBuilder ();

        // $OperationalSystem$ is written as literal text; nothing in this method substitutes it.
        sb.AppendLine ("#VelraNo Operational System: $OperationalSystem$");
        sb.AppendLine ("#Linux");
        sb.AppendLine ($@"#Official Documentation: https://www.php.net/manual/en/install.fpm.configuration.php");
        // The header carries the local time of generation, so two calls with the same arguments
        // return different content.
        DateTime now = DateTime.Now;
        now = now.ToLocalTime ();
        sb.AppendLine ("#FPM Configuration File " + now.ToString ());
        sb.AppendLine ("#######################################");

        sb.AppendLine ("#Global FPM imports");
        // Pulls in every .conf file from the global folder under basePath.
        sb.AppendLine ("include=" + PathConvertor.Convert (AppSettings.basePath + "global/*.conf"));
        // The pid file, socket and working directory all share tmp/php/majorVersion, giving each
        // major version its own runtime folder, while the error log below is one file shared by
        // all versions.
        sb.AppendLine ("pid = " + PathConvertor.Convert (AppSettings.basePath + "tmp/php/" + majorVersion + "/php-fpm.pid"));
        sb.AppendLine ("#Log level setting");
        sb.AppendLine ("#######################################");

        sb.AppendLine ("log_level = notice");
        sb.AppendLine ("error_log = " + PathConvertor.Convert (AppSettings.basePath + "log/php/php-fpm.log"));
        sb.AppendLine ("#Process manager setting");
        sb.AppendLine ("#ondemand：The child process is created on demand");
        // With ondemand, children start only when requests arrive and exit after the idle timeout
        // set below; the dynamic setting at the end is commented out and has no effect.
        sb.AppendLine ("pm = ondemand");
        sb.AppendLine ("#######################################");

        sb.AppendLine ("pm.max_requests = 500");
        sb.AppendLine ("#Timeout setting for child processes");
        sb.AppendLine ("pm.process_idle_timeout = 10s");
        sb.AppendLine ("##Worker processes");
        sb.AppendLine ("##Run FPM processes as this user");
        sb.AppendLine ("user = velrano");
        sb.AppendLine ("#Run FPM processes to this user group");
        sb.AppendLine ("group = staff");
        sb.AppendLine ("#######################################");

        sb.AppendLine ("#FPM listener configuration");
        sb.AppendLine ("listen.mode = 0666");
        // Listens on a Unix socket file in the per-version runtime folder, whose permissions come
        // from listen.mode above.
        sb.AppendLine ("listen = " + PathConvertor.Convert (AppSettings.basePath + "tmp/php/" + majorVersion + "/php-cgi.socket"));
        sb.AppendLine ("listen.allowed_clients = 127.0.0.1");
        // Written with an empty value.
        sb.AppendLine ("chroot = ");
        sb.AppendLine ("#######################################");

        sb.AppendLine ("#Next lines self explanatory");
        sb.AppendLine ("chdir = " + PathConvertor.Convert (AppSettings.basePath + "tmp/php/" + majorVersion + "/"));
        sb.AppendLine ("security.limit_extensions = .php .php3 .php4 .php5 .php7");
        sb.AppendLine ("#pm = dynamic");

        // Same target folder as the two PEAR files, so one serverName and majorVersion pair gets
        // all three files together.
        var conf = new ConfigFile
        {
            FileName = "php-fpm.conf",
            FilePath = Path.Combine (AppSettings.basePath, PackageInstaller.servicesDir, serverName, majorVersion),
            FileContent = sb.ToString ()
        };
        return conf;
    }
}
