using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading.Tasks;
using VelraNo.Utils;
using System.Runtime.Versioning;
using System.IO;

namespace VelraNo.Helpers {
    [SupportedOSPlatform("windows")]
    public static class StartupManager {
        private const string ServiceName = "VelraNoService";
        private static readonly string ServiceProcessPath = Path.Combine(AppContext.BaseDirectory, daa.eqy.aSJ(), daa.eqy.BUH());
        public static async Task<ServiceProcessManager.ServiceOperationResult> SetLaunchAtStartUp( bool IsLaunchAtStartup ) {
            DebugLog.Log(
                daa.eqy.cmz() +
                ServiceProcessPath, daa.eqy.cNA(),
                daa.eqy.cNM()
            );
            try {
                if ( IsLaunchAtStartup ) {
                    return await InstallServiceAsync();
                }
                else {
                    return await UninstallServiceAsync();
                }
            }
            catch ( Exception ex ) {
                DebugLog.Log( daa.eqy.cNa() + ex.Message, daa.eqy.cNA(),
                    daa.eqy.cNM());
                return new ServiceProcessManager.ServiceOperationResult { Success = false, ErrorMessage = daa.eqy.cNa() + ex.Message };
            }
        }

        public static bool IsServiceInstalled() {
            try {
                using ( var sc = new ServiceController( daa.eqy.BtV() ) ) {
                    var _ = sc.Status;
                    return true;
                }
            }
            catch ( InvalidOperationException ) {
                return false;
            }
        }

        public static async Task<ServiceProcessManager.ServiceOperationResult> InstallServiceAsync() {
            if ( IsServiceInstalled() ) {
                DebugLog.Log( daa.eqy.cNL(), daa.eqy.cNl(),
                    daa.eqy.cNM());
                return new ServiceProcessManager.ServiceOperationResult { Success = true, ErrorMessage = daa.eqy.cNL() };
            }

            return await RunServCtlCommand( daa.eqy.cNm() );
        }

        public static async Task<ServiceProcessManager.ServiceOperationResult> UninstallServiceAsync() {
            if ( !IsServiceInstalled() ) {
                DebugLog.Log( daa.eqy.cNs(), daa.eqy.cNT(),
                    daa.eqy.cNM());
                return new ServiceProcessManager.ServiceOperationResult { Success = true, ErrorMessage = daa.eqy.cNs() };
            }

            return await RunServCtlCommand( daa.eqy.cNt() );
        }

        private static async Task<ServiceProcessManager.ServiceOperationResult> RunServCtlCommand( string command ) {
            if ( !File.Exists( ServiceProcessPath ) ) {
                DebugLog.Log( daa.eqy.cNN() + ServiceProcessPath, daa.eqy.cNn(),
                    daa.eqy.cNM() );
                return new ServiceProcessManager.ServiceOperationResult {
                    Success = false,
                    ErrorMessage = daa.eqy.cNO() + ServiceProcessPath
                };
            }

            var process = new Process {
                StartInfo = {
                    FileName = ServiceProcessPath,
                    Arguments = command,
                    UseShellExecute = true, // 必须为 true 来使用 Verb
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = daa.eqy.cNo(),
                    RedirectStandardOutput = false
                }
            };

            try {
                DebugLog.Log( daa.eqy.cNP() + command, daa.eqy.cNn(),
                    daa.eqy.cNM());
                process.Start();
                await process.WaitForExitAsync();
                DebugLog.Log( daa.eqy.cNp() + command, daa.eqy.cNn(),
                    daa.eqy.cNM());

                if ( process.ExitCode == 0 ) {
                    DebugLog.Log( daa.eqy.cNQ() + command + daa.eqy.cNq(), daa.eqy.cNn(),
                        daa.eqy.cNM() );
                    return new ServiceProcessManager.ServiceOperationResult {
                        Success = true,
                        ErrorMessage = daa.eqy.cNQ() + command + daa.eqy.cNq()
                    };
                }
                else {
                    DebugLog.Log( daa.eqy.cNR() + process.ExitCode, daa.eqy.cNn(),
                        daa.eqy.cNM());
                    return new ServiceProcessManager.ServiceOperationResult {
                        Success = false,
                        ErrorMessage = daa.eqy.cNR() + process.ExitCode
                    };
                }
            }
            catch ( Exception ex ) {
                DebugLog.Log( daa.eqy.cNr() + ex.Message, daa.eqy.cNn(),
                    daa.eqy.cNM());
                return new ServiceProcessManager.ServiceOperationResult {
                    Success = false,
                    ErrorMessage = daa.eqy.cNS() + ex.Message
                };
            }
        }
    }
}
