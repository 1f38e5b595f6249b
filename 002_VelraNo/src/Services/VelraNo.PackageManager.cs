/*
 * Builds, in memory, the batch script files that manage one named local service. All the work
 * happens in the ServiceCMDInfo constructor. It reads two directory values from SettingService
 * once, switches on the service name and appends CMDInfo entries (file name plus script text) to
 * CMDFileInfoList, which callers read after construction. Most cases produce stop, load, status
 * and restart scripts whose text already contains ports or passwords read from SettingFile at that
 * moment. When a major version is passed, several cases also add one version-switch script per
 * known version: it sets Major, calls stop.bat, copies binaries with ROBOCOPY and calls load.bat.
 */
using VelraNo.Utils;
using System;
using System.Collections.Generic;

namespace VelraNo.PackageManager
{
    /// <summary>
    /// Pairs a script file name with the full text meant for that file; the constructor stores both
    /// values as given, with no checks.
    /// </summary>
    public class CMDInfo
    {
        /// <summary>
        /// Either a plain name such as "stop.bat", a name with a folder prefix such as
        /// "databases\\" or "force\\" in the mysql case, or a version key followed by the DIR2
        /// value.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Setting values are concatenated in when the text is built, so a later change to a
        /// setting does not alter an existing instance.
        /// </summary>
        public string BatStr;

        public CMDInfo(string fileName, string batStr)
        {
            FileName = fileName;
            BatStr = batStr;
        }
    }

    /// <summary>
    /// Holds every generated script for one service. The list order follows the Add calls, for
    /// example stop.bat before load.bat in the "redis" case.
    /// </summary>
    public class ServiceCMDInfo
    {
        /// <summary>
        /// Copied straight from the constructor argument and used as the switch key below.
        /// </summary>
        public string ServiceName;
        public string MajorVersion;
        /// <summary>
        /// Created before the switch, so the "php-extension" and default cases leave an empty list
        /// rather than null.
        /// </summary>
        public List<CMDInfo> CMDFileInfoList;

        /// <summary>
        /// A null or empty majorVerison turns off the version-switch scripts in the cases that test
        /// it. The "mariadb" case pastes the value straight into executable paths, so an empty
        /// value yields paths like "bin/bin/mariadb_/bin/...".
        /// </summary>
        public ServiceCMDInfo(string serviceName, string majorVerison)
        {
            CMDFileInfoList = new List<CMDInfo>();
            ServiceName = serviceName;
            // Both values are read once and reused by every case. DIR is placed before set.bat and
            // other absolute paths; DIR2 is appended to version-switch file names and also used
            // inside some paths.
            var DIR = SettingService.GetDIR();
            var DIR2 = SettingService.GetDIR2();
            // Exact, case-sensitive match, so a name such as "Redis" falls through to the default
            // branch.
            switch (ServiceName)
            {
                case "redis":
                    {
                        // The script first looks for the configured port in netstat output and
                        // exits with code 0 when there is no match, so stopping a service that is
                        // already stopped does not count as an error. Otherwise it asks redis-cli
                        // to shut down using the configured port and password, which are written
                        // into the text as plain values. It waits 3 seconds and force-kills only
                        // if redis-server.exe is still listed.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
                                @"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:Redis:Port")
 + @" > nul
if %errorlevel% neq 0 (
	echo 0.0.3:" +
SettingFile.Get("Transport:Redis:Port")
 + @",Service not running ...
	exit /b 0
)
""bin/redis-cli.exe"" -p " +
SettingFile.Get("Transport:Redis:Port")
 + @" -a " +
SettingFile.Get("Transport:Redis:Password")
 + @" --no-auth-warning shutdown         
TIMEOUT /t 3 >nul
tasklist /FI ""IMAGENAME eq redis-server.exe"" |findstr /i ""redis-server.exe""
IF %ERRORLEVEL% NEQ 0 (
    echo Redis successfully stopped
) ELSE (
    echo Redis stop failed, force stopping ...
    TASKKILL /F /PID redis-server.exe /T > nul  
)"));
                        // EXENAME is set before set.bat is called, so the variable is already
                        // defined while set.bat runs.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
                                @"set EXENAME=redis-server.exe
CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
bin\redis-server.exe redis.conf"));
                        // findstr returns error level 0 only when a line matched, so level 0 here
                        // means the port appears in netstat output.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
                                @"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:Redis:Port")
 + @" > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
) else (
	echo SERVICE is not running.
)"));
                        // %~dp0 expands to the folder of the running script, so restart.bat works
                        // only when stop.bat and load.bat are written to the same folder.
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
                                @"CALL ""%~dp0stop.bat"" 
CALL ""%~dp0load.bat"""
                        ));
                        // Version scripts are produced only for a non-empty major version. The
                        // requested value goes only into SET Major; the loop still emits an entry
                        // for each of the ten keys.
                        if (!string.IsNullOrEmpty(majorVerison))
                        {
                            // Maps each short version to a full version. The full value only
                            // decides which of the two templates below is used.
                            foreach (var item in new Dictionary<string, string> {
                            { "8.4",  "8.4.0"}
                            ,{ "8.2",  "8.2.4"}
                            ,{ "8.0",  "8.0.4"}
                            ,{ "7.4",  "7.4.5"}
                            ,{ "7.2",  "7.2.7"}
                            ,{ "7.0",  "7.0.15"}
                            ,{ "6.2",  "6.2.17"}
                            ,{ "6.0",  "6.0.20"}
                            ,{ "5.0",  "5.0.14"}
                            ,{ "3.2",  "3.2.12"}
                        })
                            {
                                var version = item.Key;
                                var realVersion = item.Value;
                                // Only key "8.4" (value "8.4.0") copies the cli files from
                                // bin\cli. Every other key copies from a sibling folder named
                                // after the short key; for example "7.2" copies from
                                // %~dp0VelraNo.Redis.7.2.
                                if (realVersion == "8.4.0")
                                {
                                    // The file name is the short key followed by DIR2, for example
                                    // "8.4" + DIR2.
                                    CMDFileInfoList.Add(new CMDInfo(version + DIR2, @$"SET Major=" + majorVerison + @"
                                        CALL ""%~dp0stop.bat"" 
                                        ROBOCOPY ""%~dp0..\bin\cli"" ""%~dp0..\bin"" redis-cli.exe redis-cli.bat /S /NP 
                                        CALL ""%~dp0load.bat"""));
                                }
                                else
                                {
                                    CMDFileInfoList.Add(new CMDInfo(version + DIR2, @$"SET Major=" + majorVerison + @"
                                        CALL ""%~dp0stop.bat"" 
                                        ROBOCOPY ""%~dp0VelraNo.Redis." + version + @""" ""%~dp0..\bin"" redis-cli.exe redis-cli.bat /S /NP 
                                        CALL ""%~dp0load.bat"""));
                                }
                            }
                        }
                        break;
                    }
                case "mysql":
                    {
                        // The old database.log is deleted first. If the port is free the script
                        // only echoes a message and carries on; there is no early exit here. It
                        // kills mysqld.exe by image name, then :loop takes the fifth netstat
                        // column (the PID) of any LISTENING line on the port, kills that process
                        // and jumps back until no line matches.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat", @"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
if exist ""%~dp0..\database.log"" (
	del ""%~dp0..\database.log""
)
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:MySQL:Port")
 + @" > nul
if %errorlevel% neq 0 (
	echo 0.0.3:" +
SettingFile.Get("Transport:MySQL:Port")
 + @",Service not running ...
)

tasklist /FI ""IMAGENAME eq mysqld.exe"" |findstr /i ""mysqld.exe""
IF %ERRORLEVEL% EQU 0 (
    TASKKILL /F /IM mysqld.exe  > nul
)

REM MySQL do not kill the port after stop, kill them for sure. There can be multiple mysqld.exe. So kill them all.
REM We need an extra round to clean up on XAMPP for Windows systems.
:loop
for /f ""tokens=5 delims= "" %%a in ('netstat -ano ^| find ""0.0.3:" +
SettingFile.Get("Transport:MySQL:Port")
 + @" ^| find ""LISTENING""') do (
    taskkill /f /pid %%a > nul 2>&1
    goto loop
)
:bratatra
echo MySQL stopped."));

                        // MySQLDir2 is cleared, then set to the name of the first folder matching
                        // *_mysql* in the script's parent folder; the goto leaves the for loop
                        // after that first assignment. With no matching folder, the fixed name
                        // mysql_2000_32 is run instead. Both output and errors go to database.log,
                        // the file stop.bat deletes.
                        CMDFileInfoList.Add(new CMDInfo("load.bat", @"SET EXENAME=mysqld.exe
CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
set MySQLDir2=
setlocal enabledelayedexpansion
for /d %%a in (""%~dp0..\*_mysql*"") do (

    if not ""!MySQLDir2!""==""%%~nxa"" (
        set ""MySQLDir2=%%~nxa""
        goto :break
    )

    :break
    echo !MySQLDir2!
)
if defined MySQLDir2 (
    bin\bin\" + @"%MySQLDir2%"" --defaults-file=my.ini mysqld > ""%~dp0..\database.log"" 2>&1
) else (
    bin\bin\mysql_2000_32 --defaults-file=my.ini mysqld > ""%~dp0..\database.log"" 2>&1
)


rem bin\bin\mysql_5_7_23_winx64   --defaults-file=my.ini mysqld > ../../database.log 2>&1
                            "));

                        // Same port probe as the stop script, except that it reports the state
                        // instead of acting on it.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:MySQL:Port")
+ @" > nul
if %errorlevel% == 0 (
	echo SERVICE is running!
)else (
	echo SERVICE is not running.
)"));
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL ""%~dp0stop.bat"" 
CALL ""%~dp0load.bat"""
                        ));
                        // The dictionary has a generic "mysql" key, which gets only a switch
                        // script because of the continue below, and fourteen numbered keys.
                        if (!string.IsNullOrEmpty(majorVerison))
                        {
                            foreach (var item in new Dictionary<string, string> {
                            { "mysql", "MysqlDir2"},
                            {"9.6", "mysql_9_6_main_x64"},
                            {"9.5", "mysql_9_5_main_x64"},
                            {"9.4", "mysql_9_4_main_x64"},
                            {"9.3", "mysql_9_3_main_x64"},
                            {"9.2", "mysql_9_2_main_x64"},
                            {"9.1", "mysql_9_1_main_x64"},
                            {"9.0", "mysql_9_0_main_x64"},

                            {"8.4", "mysql_8_4_main_x64"},
                            {"8.3", "mysql_8_3_main_x64"},
                            {"8.2", "mysql_8_2_main_x64"},
                            {"8.1", "mysql_8_1_main_x64"},
                            {"8.0", "mysql_8_0_main_x64"},

                            {"5.7", "mysql_5_7_main_x64"},
                            {"5.6", "mysql_5_6_main_x64"}
                        })
                            {

                                // The value is the folder name written into MySQLDir2; for example
                                // key "8.4" gives mysql_8_4_main_x64.
                                var version = item.Key;
                                var dir = item.Value;
                                // For key "8.4" this writes the file "8.4" + DIR2. It stops the
                                // service, copies %~dp0VelraNo.MySQL.8.4 with its subfolders into
                                // ..\bin and calls load.bat.
                                CMDFileInfoList.Add(new CMDInfo(version + DIR2,
                                    @$"SET Major=" + majorVerison + @"
SET MySQLDir2=" + dir + @"
CALL ""%~dp0stop.bat"" 
ROBOCOPY ""%~dp0VelraNo.MySQL." + version + @""" ""%~dp0..\bin"" /S /NP
CALL ""%~dp0load.bat""
"
                                ));
                                // The generic entry gets no config file and no force script.
                                if (version == "mysql")
                                {
                                    continue;
                                }
                                // One config file per numbered version under databases\. The data
                                // and log paths keep the dots of the key, so "9.1" gives
                                // backup\database\mysql_9.1 and logs\mysql_9.1.log. The port is
                                // fixed in this text and is not read from SettingFile.
                                CMDFileInfoList.Add(new CMDInfo("databases\\" + version + @"-config.ini",
@"[mysqld]
port=3306
datadir=backup\database\mysql_" + version + @"
log_error=logs\mysql_" + version + @".log
explicit_defaults_for_timestamp = true
innodb_strict_mode=0
"
                                ));
                                // Once the continue above has run, "5.7" and "8.0" are the only
                                // keys skipped here, so eleven numbered versions get a force
                                // script.
                                if (version != "mysql" && version != "5.7" && version != "8.0")
                                {

                                    // In order, the script kills mysqld and runs
                                    // --initialize-insecure with the version's config file. It
                                    // deletes the Mysql Windows service, starts mysqld in the
                                    // background and waits 6 seconds. It then runs a script from
                                    // DIR and a backup script, passing "mysql", the key and the
                                    // folder name with dots replaced; folder values contain no
                                    // dots, so they pass unchanged. Finally it recreates the
                                    // service with auto start. MySQLDir2 is rebuilt from the key:
                                    // "9.1" gives mysql_9_1_main_x64, the same as the dictionary
                                    // value.
                                    CMDFileInfoList.Add(new CMDInfo("force\\" + version + "-restart.bat",
@"@echo off
SET Major=" + item.Key + @"
SET MySQLDir2=" + "mysql_" + item.Key.Replace(".","_") + @"_main_x64
SET EXENAME=mysqld.exe
@echo Stop the service
TASKKILL /F /IM mysqld.exe /T 1>nul
@echo Kill port
""bin\bin\mysqld.exe"" --defaults-file=" + item.Key + @"-config.ini --initialize-insecure
@echo Launch " + item.Key + @"...
SC delete Mysql" + @"
start /b ""bin\bin\mysqld.exe"" --defaults-file=" + item.Key + @"-config.ini mysqld > database.log 2>&1
@echo Wait for Mysql to boot
timeout /T 6
" + DIR
 + @"insidezokai.bat
@echo CALL BACKUP
CALL ../bin/mysql/backup-and-new-bin.bat mysql " + item.Key + @" " + item.Value.Replace(".", "_")
 + @"
SC delete Mysql
sc create Mysql start= auto binPath= """ + DIR2
 + @" @service/mysql/rc start | -Mysql"" DisplayName= Mysql_172.26.5.49_3306
CALL mysql.bat start
"
                                    ));
                                }
                            }
                        }
                        break;
                    }
                case "postgresql":
                    {
                        // The process is killed by image name only when tasklist finds it. There
                        // is no port check, unlike the other stop scripts.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
@"set EXENAME=postgres.exe

CALL ""%~dp0set.bat"" 
tasklist /FI ""IMAGENAME eq postgres.exe"" |findstr /i ""postgres.exe""
IF %ERRORLEVEL% EQU 0 (
    TASKKILL /F /IM postgres.exe > nul
)"));
                        // This script does not cd to %VOL%%RunDir%, so bin\winx64 and data resolve
                        // against whatever folder is current after set.bat returns. The server
                        // listens on all interfaces at the configured port.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"CALL ""%~dp0set.bat"" 
bin\winx64\postgres -D data -h 0.0.0.0 -p " + SettingFile.Get("Transport:PostgreSQL:Port") + @"
echo Load postgresql !"));

                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL ""%~dp0set.bat"" 
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:PostgreSQL:Port")
+ @" > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
) else (
	echo SERVICE is not running.
)"));
                        // Goes through @service/postgresql/rc with a 5-second pause, instead of
                        // calling stop.bat and load.bat like the other restart scripts.
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL @service/postgresql/rc stop
TIMEOUT 5
CALL @service/postgresql/rc start"
                        ));
                        if (!string.IsNullOrEmpty(majorVerison))
                        {
                            // Only one switch script, named after the requested major version. For
                            // example "15" gives "postgresql_15" + DIR2, which copies
                            // bin\winx64_15 over bin\winx64.
                            CMDFileInfoList.Add(new CMDInfo("postgresql_" + majorVerison + DIR2,
                                @$"SET Major=" + majorVerison + @"
CALL ""%~dp0stop.bat"" 
ROBOCOPY ""%~dp0..\bin\winx64_" + majorVerison + @""" ""%~dp0..\bin\winx64"" /S /NP
CALL ""%~dp0load.bat"""));
                        }
                        break;
                    }
                case "caddy":
                    {
                        CMDFileInfoList.Add(new CMDInfo("reload.bat",
@"CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
""bin\caddy.exe"" reload"));
                        // Exits with 0 when the HTTP port is free. Otherwise it reloads, runs
                        // caddy stop, force-kills if caddy.exe is still listed, then reloads
                        // again. CALL reload has neither %~dp0 nor an extension, so cmd looks for
                        // it in the current folder and on PATH.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
@"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:HTTP:Port")
 + @" > nul
if %errorlevel% neq 0 (
	echo 0.0.3:" +
SettingFile.Get("Transport:HTTP:Port")
 + @",Service not running ...
	exit /b 0
)
CALL reload 
SET errcode=%ERRORLEVEL%
IF %errcode% EQU 0 (
	ECHO Reload OK
) ELSE (
	ECHO Reload Fail
)
""bin/caddy.exe"" stop 
tasklist /FI ""IMAGENAME eq caddy.exe"" |findstr /i ""caddy.exe""
IF %ERRORLEVEL% NEQ 0 (
	echo Caddy successfully stopped
) ELSE (
	echo Caddy stop failed, force stopping ...
	TASKKILL /F /PID caddy.exe /T 1>nul
)
CALL reload 
SET errcode=%ERRORLEVEL%
IF %errcode% EQU 0 (
	ECHO Reload OK
) ELSE (
	ECHO Reload Fail
)"));
                        // Runs only the reload command. ERRORLEVEL is copied into errcode right
                        // away so the IF tests the result of the reload.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
CALL reload 
SET errcode=%ERRORLEVEL%
IF %errcode% EQU 0 (
	ECHO Reload OK
) ELSE (
	ECHO Reload Fail
)"));
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:HTTP:Port")
 + @" > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
)else (
	echo SERVICE is not running.
)"));
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL ""%~dp0stop.bat"" 
CALL ""%~dp0load.bat""")
);
                        if (!string.IsNullOrEmpty(majorVerison))
                        {
                            // The switch script is named "caddy_" + major + DIR2.
                            CMDFileInfoList.Add(new CMDInfo($"caddy_{majorVerison}" + DIR2,
@$"SET Major=" + majorVerison + @"
CALL ""%~dp0stop.bat"" 
ROBOCOPY ""%~dp0..\bin"" ""%~dp0..\bin"" caddy.exe caddy.bat /S /NP
CALL ""%~dp0load.bat"""));
                        }
                        break;
                    }
                case "mongodb":
                    {
                        // Port 27017 is fixed in the text, not read from SettingFile. The script
                        // exits with 0 when the port is not found; otherwise it kills the mongod
                        // process tree and hides its output.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
@"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.2:27017 > nul
if %errorlevel% neq 0 (
	echo 0.0.2:27017,Service not running ...
	exit /b 0
)
taskkill /im mongod.exe /f /t >nul 2>nul"));
                        // Starts the server with authentication enabled and data\db as its data
                        // path, both relative to %VOL%%RunDir%.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
bin\mongod --auth --dbpath data\db"));
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.2:27017 > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
) else (
	echo SERVICE is not running.
)"));
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL ""%~dp0stop.bat"" 
CALL ""%~dp0load.bat"""));
                        break;
                    }
                case "memcached":
                    {
                        // Checks the process list rather than the port. It exits with 0 when
                        // memcached.exe is absent and kills the process tree otherwise.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
@"@echo off
CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
tasklist /FI ""IMAGENAME eq memcached.exe"" 2>nul | find /I ""memcached.exe"">nul
if %errorlevel%==0 (echo SERVICE is running!) else (echo SERVICE is not running.&exit /b 0)
TASKKILL /F /IM memcached.exe /T 1>nul"));
                        // start opens the server in its own window so the script can go on. The
                        // exit without /b then ends the whole cmd session, including a caller that
                        // used CALL.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"@echo off
CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
start bin\bin\memcached.exe -l 0.0.0.0 -p " + SettingFile.Get("Transport:Memcached:Port") + @"
exit 0"));
                        // The status check uses the configured port, while stop.bat uses the
                        // process list.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"@echo off
CALL ""%~dp0set.bat""
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:"
+ SettingFile.Get("Transport:Memcached:Port") + @" > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
) else (
	echo SERVICE is not running.
)"));
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL ""%~dp0stop.bat""
CALL ""%~dp0load.bat"""));
                        break;
                    }
                case "php":
                    {
                        // Exits with 0 when pid/php-fpm.pid is missing. If perl -v fails it
                        // installs Win32::Mutex through cpan, then waits on the mutex
                        // 'stop_php-fpm' and branches on the printed value. 3 ends with code 1. 0
                        // pauses with ping, kills the PID passed as the first argument (%1) and
                        // ends with 0. 1064 kills php-cgi.exe and ends with 1. Any value other
                        // than 128 ends with 1. Only 128 reaches the release and the final echo.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
@"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
if not exist ""pid/php-fpm.pid"" (
 echo SERVICE is not running.
 exit /b 0
)
perl -v >nul 2>nul || cpan Win32::Mutex >nul 2>nul
FOR /F ""usebackq delims="" %%a IN (`perl -MWin32::Mutex -e ""print Win32::Mutex::wait('stop_php-fpm')""`) DO SET res=%%a
IF %res% EQU 3 (
 echo Cannot obtain mutex for stop
 exit /b 1
)
IF %res% EQU 0 (
 ping -n 15 127.0.0.1 >nul 2>nul
 taskkill /pid %1 /f
 exit /b 0
)
IF %res% EQU 1064 (
 echo php-fpm seems not to be started
 taskkill /f /im php-cgi.exe
 exit /b 1
)
IF %res% NEQ 128 (
 echo php-fpm stop failed
 exit /b 1
)
perl -MWin32::Mutex -e ""print Win32::Mutex::release('stop_php-fpm')"" >nul
echo php-fpm stopped by %1"));
                        // start /b /w runs bin\start.bat in a new cmd in the same window and waits
                        // for it to finish before echoing.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"SET EXENAME=php-fpm.exe
CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
start /b /w cmd /C call ""bin\start.bat""
echo php-fpm load FIN !
"));

                        // Running state is judged only by whether the pid file exists, and its
                        // content is printed with more.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
if exist ""pid/php-fpm.pid"" (
 echo php-fpm seems to be running with pid=
 more ""pid/php-fpm.pid""
 echo SERVICE is running!
) else (
 echo php-fpm seems not to be running
 echo SERVICE is not running.
)
"));

                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL ""%~dp0stop.bat"" 
CALL ""%~dp0load.bat"""));


                        // Without a major version, only the four base scripts are produced.
                        if (string.IsNullOrEmpty(majorVerison))
                        {
                            break;
                        }
                        // Seventeen entries, including a generic "php" key mapped to PHPDir. Key
                        // "7.4" writes "7.4" + DIR2 with PHPDir=PHP740, while Major always holds
                        // the requested major version, not the key.
                        foreach (var kv in new Dictionary<string, string> {
                            { "php", "PHPDir"},
                            { "5.4", "PHP540"},
                            {"5.5", "PHP550"},
                            {"5.6", "PHP560"},
                            {"7.0", "PHP700"},
                            {"7.1", "PHP710"},
                            {"7.2", "PHP720"},
                            {"7.3", "PHP730"},
                            {"7.4", "PHP740"},
                            {"8.0", "PHP800"},
                            {"8.1", "PHP810"},
                            {"8.2", "PHP820"},
                            {"8.3", "PHP830"},
                            {"8.4", "PHP840"},
                            {"8.5", "PHP850"},
                            {"8.6", "PHP860"},
                            {"8.7", "PHP870"},
                        })
                        {
                            var version = kv.Key;
                            var dir = kv.Value;

                            CMDFileInfoList.Add(new CMDInfo(version + DIR2,
                                @$"SET Major=" + majorVerison + @"
SET PHPDir=" + dir + @"
CALL ""%~dp0stop.bat"" 
ROBOCOPY ""%~dp0..\bin"" ""%~dp0..\bin"" php-fpm.bat php.ini /S /NP
CALL ""%~dp0load.bat""
"));
                        }
                        break;
                    }
                case "frp":
                    {
                        // Echoes the running state, then kills every frp* image whether or not one
                        // was found.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
                            @"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
tasklist /FI ""IMAGENAME eq frp*"" 2>nul | find /I ""frp"">nul
if %errorlevel%==0 (echo SERVICE is running!) else (echo SERVICE is not running.)
TASKKILL /F /IM frp* /T"));
                        // Runs frpc with etc\frpc.ini in its own window, so the script returns
                        // while the client keeps running.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
                            @"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
start bin\frpc.exe -c etc\frpc.ini"));
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
                            @"CALL ""%~dp0set.bat"" 
cd /D %VOL%%RunDir%
tasklist /FI ""IMAGENAME eq frp*"" 2>nul | find /I ""frp"">nul
if %errorlevel%==0 (echo SERVICE is running!) else (echo SERVICE is not running.)
"));
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
                            @"CALL ""%~dp0stop.bat"" 
CALL ""%~dp0load.bat"""));


                        // Without a major version, only the four base scripts are produced.
                        if (string.IsNullOrEmpty(majorVerison))
                        {
                            break;
                        }
                        // Twenty-one entries whose keys equal their values. The key names the file
                        // and the value names the source folder.
                        foreach (var kv in new Dictionary<string, string> {
                            { "v0.20.0", "v0.20.0"},
                            { "v0.21.0", "v0.21.0"},
                            { "v0.22.0", "v0.22.0"},
                            { "v0.23.0", "v0.23.0"},
                            { "v0.23.0_2", "v0.23.0_2"},
                            { "v0.24.0", "v0.24.0"},
                            { "v0.24.1", "v0.24.1"},
                            { "v0.25.0", "v0.25.0"},
                            { "v0.25.1", "v0.25.1"},
                            { "v0.25.2", "v0.25.2"},
                            { "v0.26.0", "v0.26.0"},
                            { "v0.27.0", "v0.27.0"},
                            { "v0.28.0", "v0.28.0"},
                            { "v0.28.1", "v0.28.1"},
                            { "v0.29.0", "v0.29.0"},
                            { "v0.29.1", "v0.29.1"},
                            { "v0.30.0", "v0.30.0"},
                            { "v0.31.0", "v0.31.0"},
                            { "v0.32.0", "v0.32.0"},
                            { "v0.32.1", "v0.32.1"},
                            { "v0.33.0", "v0.33.0"},

                        })
                        {
                            // A raw interpolated string: {{kv.Value}} is replaced, and single
                            // braces and quotes stay literal. /E also copies empty subfolders into
                            // ..\bin, and frps.toml is copied from the frps subfolder into the
                            // parent folder.
                            CMDFileInfoList.Add(new CMDInfo(kv.Key + DIR2,
                            $$"""
@echo off
CALL "%~dp0stop.bat" 
ROBOCOPY "%~dp0VelraNo.Frp.{{kv.Value}}" "%~dp0..\bin" /E /NP
ROBOCOPY "%~dp0VelraNo.Frp.{{kv.Value}}\frps" "%~dp0..\" frps.toml /NP
CALL "%~dp0load.bat"
"""
                            ));
                        }
                        break;
                    }
                case "caddy-frp-extension":
                    {
                        // This case builds paths from DIR and RC.VelraNoWWWRootPkgPath() instead
                        // of %~dp0. %CD:~0,-1% drops the last character of the current folder
                        // path, and the replacements turn the literal sequences \n, \\n and \x08
                        // into "/". The script ends by calling 2-install-extension.bat under
                        // install + DIR2.
                        CMDFileInfoList.Add(new CMDInfo("CaddyUninstall.bat", @"
CALL """+DIR+@"set.bat"" 
cd /D " + DIR + RC.VelraNoWWWRootPkgPath() + @"
REM eventually strip trailing (back)slash
set needle=\
if "":%CD%"":==""%needle%"" goto :eof
set thestring=%CD:~0,-1%

REM Remove n, \n, \\n and \b out of path. This fixes \nypen\caddy.exe reload.
set str=%thestring%
set str=%str:\n=/%
set str=%str:\\n=/%
set str=%str:\x08=/%

cd ""%str%""
""@>PH@\bin\caddy.exe"" upgrade

CALL """ + DIR + RC.VelraNoWWWRootPkgPath() + @"install" + DIR2 + @"\2-install-extension.bat"""));

                        // Same path handling as CaddyUninstall.bat, but it ends with
                        // 1-install-binary.bat under the same install + DIR2 folder.
                        CMDFileInfoList.Add(new CMDInfo("CaddyInstall.bat",
@"CALL """+DIR+@"set.bat"" 
cd /D " + DIR + RC.VelraNoWWWRootPkgPath() + @"
REM eventually strip trailing (back)slash
set needle=\
if "":%CD%"":==""%needle%"" goto :eof
set thestring=%CD:~0,-1%

REM Remove n, \n, \\n and \b out of path. This fixes \nypen\caddy.exe reload.
set str=%thestring%
set str=%str:\n=/%
set str=%str:\\n=/%
set str=%str:\x08=/%

cd ""%str%""
""@>PH@\bin\caddy.exe"" upgrade
CALL """ + DIR + RC.VelraNoWWWRootPkgPath() + @"install" + DIR2 + @"\1-install-binary.bat"""));
                        // Major is set to 8.34 only around the caddy stop script and the copy, and
                        // cleared before the caddy load script runs.
                        CMDFileInfoList.Add(new CMDInfo("install.bat",
@"CALL """+DIR+@"set.bat"" 
SET Major=8.34
CALL " + DIR + RC.VelraNoWWWRootPkgPath() + "caddy" + DIR2 + "stop.bat" + @"
ROBOCOPY """ + DIR + @"\bin"" """ + DIR + @"\bin"" caddy.exe /S /NP
SET Major=
CALL " + DIR + RC.VelraNoWWWRootPkgPath() + "caddy" + DIR2 + "load.bat"));
                        // chcp 65001 switches the console to UTF-8 before the version is printed.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL """+DIR+@"set.bat"" 
cd /D " + DIR + @"
chcp 65001
""bin\caddy.exe"" version"));                        break;
                    }
                // Produces no scripts, so the list stays empty.
                case "php-extension":
                    {
                        break;
                    }
                case "velrano-cli-php":
                    {
                        // Only an exec architecture of exactly "arm64" adds the "-arm64" suffix;
                        // any other value adds nothing.
                        var currArchitecture = SystemInfo.Instance.ExecArchitecture == "arm64" ? "-arm64" : "";

                        CMDFileInfoList.Add(new CMDInfo("install.bat",
@"CALL """+DIR+@"set.bat"" 
""@service/php-fpm/install-php"
+ currArchitecture + @""""));
                        // Always prints 1.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL """+DIR+@"set.bat"" 
echo 1"));

                        break;
                    }
                case "php-extension-default":
                    {
                        // Creates the www folder under %VOL% only when it is missing.
                        CMDFileInfoList.Add(new CMDInfo("1-init-user.bat",
@"CALL """+DIR+@"set.bat""
if not exist ""%VOL%VelraNo\www"" mkdir ""%VOL%VelraNo\www"""));
                        if (string.IsNullOrEmpty(majorVerison))
                        {
                            break;
                        }
                        // Nine keys, all mapped to the same "PHPDir" value. Each script only sets
                        // variables and calls set.bat; nothing is stopped or copied.
                        foreach (var kv in new Dictionary<string, string>
                        {
                            { "php", "PHPDir"},
                            { "8.0", "PHPDir"},
                            { "8.1", "PHPDir"},
                            { "8.2", "PHPDir"},
                            { "8.3", "PHPDir"},
                            { "8.4", "PHPDir"},
                            { "8.5", "PHPDir"},
                            { "8.6", "PHPDir"},
                            { "8.7", "PHPDir"},
                        })
                        {
                            var version = kv.Key;
                            var dir = kv.Value;
                            CMDFileInfoList.Add(new CMDInfo(version + DIR2,
                                @$"SET Major=" + majorVerison + @"
SET PHPDir=" + dir + @"
CALL """+DIR+@"set.bat"""));
                        }
                        break;
                    }
                case "composer":
                    {
                        // When majorVerison is null or empty the text reads "SET Major=", which
                        // clears the variable in cmd. The composer loader path is built from DIR
                        // and the phpInstallPath setting, and its argument from DIR and
                        // PHPCurrentVersion. The script then calls rc with Restart.
                        CMDFileInfoList.Add(new CMDInfo("2-install-extension.bat",
                            @"CALL """+DIR+@"set.bat"" 
REM eventually strip trailing (back)slash
set needle=\
if "":%CD%"":==""%needle%"" goto :eof
set thestring=%CD:~0,-1%

REM Remove n, \n, \\n and \b out of path. This fixes \nypen\caddy.exe reload.
set str=%thestring%
set str=%str:\n=/%
set str=%str:\\n=/%
set str=%str:\x08=/%
SET Major=" + majorVerison + @"
" + DIR + SettingFile.Get("phpInstallPath") + @"\@service\composer\load-composer.bat """ + DIR + "/" + SettingFile.Get("PHPCurrentVersion") + @"""
call """+DIR+@"rc"" Restart"));
                        break;
                    }
                case "tools":
                    {
                        // reload.bat, load.bat and status.bat carry the same text: each runs
                        // adminer.exe reload with UTF-8 output.
                        CMDFileInfoList.Add(new CMDInfo("reload.bat",
@"CALL """+DIR+@"set.bat""
cd /D %VOL%%RunDir%
@echo off
chcp 65001 1>nul
""%VOL%VelraNo\bin\vendor\adminer.exe"" reload 
@echo on"));
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"CALL """+DIR+@"set.bat""
cd /D %VOL%%RunDir%
@echo off
chcp 65001 1>nul
""%VOL%VelraNo\bin\vendor\adminer.exe"" reload 
@echo on"));
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL """+DIR+@"set.bat""
cd /D %VOL%%RunDir%
@echo off
chcp 65001 1>nul
""%VOL%VelraNo\bin\vendor\adminer.exe"" reload 
@echo on"));
                        break;
                    }
                case "dnmp":
                    {
                        // The first line of the pid file is read into line with set /p. If the
                        // file is missing, line stays unset. The mutex branches match the php stop
                        // script, but they kill %line% and php-fpm.exe instead of %1 and
                        // php-cgi.exe.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat",
@"CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
if exist ""pid/php-fpm.pid"" (
 set /p line=<pid/php-fpm.pid
)
perl -v >nul 2>nul || cpan Win32::Mutex >nul 2>nul
FOR /F ""usebackq delims="" %%a IN (`perl -MWin32::Mutex -e ""print Win32::Mutex::wait('stop_php-fpm')""`) DO SET res=%%a
IF %res% EQU 3 (
 echo Cannot obtain mutex for stop
 exit /b 1
)
IF %res% EQU 0 (
 ping -n 15 127.0.0.1 >nul 2>nul
 taskkill /pid %line% /f
 exit /b 0
)
IF %res% EQU 1064 (
 echo php-fpm seems not start
 taskkill /f /im php-fpm.exe
 exit /b 1
)
IF %res% NEQ 128 (
 echo php-fpm stop failed
 exit /b 1
)
perl -MWin32::Mutex -e ""print Win32::Mutex::release('stop_php-fpm')"" >nul
echo php-fpm stopped by %line%"));
                        // load.bat runs the start PHP script and ends with exit /b 1, so callers
                        // see error level 1 whatever the outcome. restart.bat is added on the same
                        // line and calls grace-reload.exe with a reload script under DIR and the
                        // run folder.
                        CMDFileInfoList.Add(new CMDInfo("load.bat",
@"CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
bin\php.exe bratatra-dnmp-start.php
exit /b 1")); CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
psmisc\grace-reload.exe "+ DIR + @"Application\service\php-fpm\bratatra-reload-php-fpm.bat %VOL%%RunDir%"));
                        // Runs three tools from bin in turn and does not judge running state.
                        CMDFileInfoList.Add(new CMDInfo("status.bat",
@"CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
bin\stat.exe
bin\psfile.exe
bin\uptime.exe"));
                        break;
                    }
                case "rc":
                    {
                        // Eight one-line forwarders, each calling rc2.bat under DIR with an action
                        // word that combines the operation and the target.
                        CMDFileInfoList.Add(new CMDInfo("load.php.bat",
@"call """+DIR+@"rc2.bat"" load-php"));
                        CMDFileInfoList.Add(new CMDInfo("load.nginx.bat",
@"call """+DIR+@"rc2.bat"" load-nginx"));
                        CMDFileInfoList.Add(new CMDInfo("restart.php.bat",
@"call """+DIR+@"rc2.bat"" restart-php"));
                        CMDFileInfoList.Add(new CMDInfo("restart.nginx.bat",
@"call """+DIR+@"rc2.bat"" restart-nginx"));
                        CMDFileInfoList.Add(new CMDInfo("status.php.bat",
@"call """+DIR+@"rc2.bat"" status-php"));
                        CMDFileInfoList.Add(new CMDInfo("status.nginx.bat",
@"call """+DIR+@"rc2.bat"" status-nginx"));
                        CMDFileInfoList.Add(new CMDInfo("stop.php.bat",
@"call """+DIR+@"rc2.bat"" stop-php"));
                        CMDFileInfoList.Add(new CMDInfo("stop.nginx.bat",
@"call """+DIR+@"rc2.bat"" stop-nginx"));
                        break;
                    }
                case "bratatra":
                    {
                        // Four entries. The nginx ones call nginx\\ scripts relative to the
                        // current folder, and the others call the names written in the text.
                        CMDFileInfoList.Add(new CMDInfo("restart.php.bat", "call B"));
                        CMDFileInfoList.Add(new CMDInfo("restart.nginx.bat", "call nginx\\restart.bat"));
                        CMDFileInfoList.Add(new CMDInfo("status.php.bat", "call C"));
                        CMDFileInfoList.Add(new CMDInfo("status.nginx.bat", "call nginx\\status.bat"));
                        break;
                    }
                case "mariadb":
                    {
                        // The major version goes straight into the path; for example "11.4" gives
                        // bin/bin/mariadb_11.4/bin/mysqladmin.exe. A free port only prints a
                        // message, and the shutdown runs anyway with the credentials fixed in the
                        // text.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat", @"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:MariaDB:Port")
 + @" > nul
if %errorlevel% neq 0 (
	echo 0.0.3:" +
SettingFile.Get("Transport:MariaDB:Port")
 + @",Service not running ...
)
""bin/bin/mariadb_" + majorVerison + @"/bin/mysqladmin.exe"" -h localhost -u root -proot shutdown"));
                        // Runs --initialize-insecure on every load before starting mysqld in the
                        // foreground with my.ini.
                        CMDFileInfoList.Add(new CMDInfo("load.bat", @"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
""bin/bin/mariadb_" + majorVerison + @"/bin/mysqld.exe"" --defaults-file=my.ini --initialize-insecure
""bin/bin/mariadb_" + majorVerison + @"/bin/mysqld.exe"" --defaults-file=my.ini
"));
                        CMDFileInfoList.Add(new CMDInfo("status.bat", @"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:" +
SettingFile.Get("Transport:MariaDB:Port")
+ @" > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
) else (
	echo SERVICE is not running.
)"));
                        // Holds the same shutdown command as stop.bat and no start command.
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
""bin/bin/mariadb_" + majorVerison + @"/bin/mysqladmin.exe"" -h localhost -u root -proot shutdown"));
                        break;
                    }
                case "minio":
                    {
                        // Echoes the state, then kills minio.exe whether or not it was found.
                        CMDFileInfoList.Add(new CMDInfo("stop.bat", @"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
tasklist /FI ""IMAGENAME eq minio.exe"" 2>nul | find /I ""minio.exe"">nul
if %errorlevel%==0 (echo SERVICE is running!) else (echo SERVICE is not running.)
TASKKILL /F /IM minio.exe /T 1>nul"));
                        // Starts the server in its own window with ":9001" and ":9000" as
                        // arguments and data\object-storages as its storage folder.
                        CMDFileInfoList.Add(new CMDInfo("load.bat", @"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
start bin\bin\minio.exe server console-address "":9001"" --address "":9000"" data\object-storages"));
                        // Port 9000 is fixed in the text and matches the --address value in
                        // load.bat.
                        CMDFileInfoList.Add(new CMDInfo("status.bat", @"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
netstat -ano | findstr 0.0.3:9000 > nul
if %errorlevel% == 0 (
    echo SERVICE is running!
) else (
	echo SERVICE is not running.
)"));
                        // Calls the stop and load scripts by absolute path under DIR
                        // service\minio, not through %~dp0.
                        CMDFileInfoList.Add(new CMDInfo("restart.bat",
@"@echo off
CALL """+DIR+@"set.bat"" 
cd /D %VOL%%RunDir%
CALL """ + DIR + @"service\minio\stop.bat""
CALL """ + DIR + @"service\minio\load.bat"""));
                        if (!string.IsNullOrEmpty(majorVerison))
                        {
                            // Six release tags whose keys equal their values. Each switch script
                            // sets Version and copies minio.exe from bin\bin\minio_<tag> into
                            // bin\bin.
                            foreach (var item in new Dictionary<string, string> {
                                { "RELEASE.2024-08-03T04-33-23Z", "RELEASE.2024-08-03T04-33-23Z"},
                                { "RELEASE.2024-08-17T01-24-54Z", "RELEASE.2024-08-17T01-24-54Z"},
                                { "RELEASE.2024-08-29T01-40-52Z", "RELEASE.2024-08-29T01-40-52Z"},
                                { "RELEASE.2024-09-22T00-33-43Z", "RELEASE.2024-09-22T00-33-43Z"},
                                { "RELEASE.2024-10-02T17-50-41Z", "RELEASE.2024-10-02T17-50-41Z"},
                                { "RELEASE.2024-10-13T13-34-11Z", "RELEASE.2024-10-13T13-34-11Z"},
                            })
                            {
                                CMDFileInfoList.Add(new CMDInfo(item.Key + DIR2, @$"SET Version=" + item.Value + @"
CALL """ + DIR + @"service\minio\stop.bat""
ROBOCOPY """ + DIR + @"bin\bin\minio_" + item.Value + @""" """ + DIR + @"bin\bin"" minio.exe -E /S /NP
CALL """ + DIR + @"service\minio\load.bat"""
));
                            }
                        }
                        break;
                    }
                default:
                    {
                        // An unknown name only logs a message, with a Chinese text and an English
                        // detail. No exception is raised, and the caller gets an empty list.
                        DebugLog.Log("VelraNo.PackageManager.CMDFileInfo 错误:" + serviceName + ",没有对应的服务命令", this,
                            $$"""
VelraNo.PackageManager.CMDFileInfo missiing corresponding commands:{{serviceName}}
""");
                        break;
                    }
            }

        }

    }
}
