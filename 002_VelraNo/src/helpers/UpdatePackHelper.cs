/*
 * Brings stored service data and generated files in line with the services the database reports as
 * needing a default site. RegeneratedServiceCmdFileForInstalledService reruns the .cmd files for
 * Apache and Nginx, along with the MySQL link fix, all at the same time. FixDataForDefaultSites
 * goes through five services in turn. For each one it either repairs its default-site record or
 * runs uninstall cleanup. It then calls UpdateSystemHostFile and restarts Redis if it is running.
 * The two larger methods catch any exception and only log its message, so their callers never see
 * a failure.
 */
using VelraNo.PackageManager;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;

namespace VelraNo.Helpers {
    public class UpdatePackHelper {
        // 系统服务 相关数据处理
        public static async Task RegeneratedServiceCmdFileForInstalledService() {
            try {
                string serviceNeedDefaultSite = DatabaseHelper.GetServiceNeedDefaultSite();
                
                // 已经存在的默认站点需要替换
                List<Task> tasksList = new List<Task>();
                // This is a substring match on the returned text, so any value containing "Apache"
                // selects it. Each task starts running when its method is called, not when WhenAll
                // is reached.
                if (serviceNeedDefaultSite.Contains("Apache")) {
                    foreach (var cmd in new ServiceCMDInfo("Apache", ".cmd").CMDFileInfoList) {
                        tasksList.Add(PackageInstaller.ProcessSingleCMDFileAsync(cmd));
                    }
                }
                if (serviceNeedDefaultSite.Contains("Nginx")) {
                    foreach (var cmd in new ServiceCMDInfo("Nginx", ".cmd").CMDFileInfoList) {
                        tasksList.Add(PackageInstaller.ProcessSingleCMDFileAsync(cmd));
                    }
                }
                
                // 默认站点依赖处理
                tasksList.Add(FixMySQLDefaultEtcLink());
            
                // 并行执行所有任务，但不阻塞调用方
                await Task.WhenAll(tasksList);
            } catch (Exception ex) {
                // Only the exception message is logged, and the method still completes normally.
                // Tasks that had not finished are not awaited further.
                DebugLog.Log("UpdatePackHelper::RegeneratedServiceCmdFileInDefaultSite 错误："+ex.Message);
            }
        }

        // 系统服务 变更，进行再替换 MySQL 默认配置链接
        public static async Task FixMySQLDefaultEtcLink() {
            // When no MySQLVersion setting is stored, the configured default version is used
            // instead.
            await PackageInstaller.CreateDefaultSQLServerSymbolicLink(DatabaseHelper.GetSettingByKeyName("MySQLVersion") ?? VelraNoConfig.DEFAULT_MYSQL_VERSION, true);
        }

        
        public static async Task FixDataForDefaultSites() {
            try{
                var serviceNeedDefaultSite = DatabaseHelper.GetServiceNeedDefaultSite();
                
                // 旧数据兼容
                if (serviceNeedDefaultSite.Contains(ServiceConfig.SERVICE_APACHE)) {
                    // Each service takes one of two paths. Listed ones get their default-site
                    // record repaired with their own port, the base group and their SSL port.
                    // Unlisted ones go through post-uninstall cleanup. The steps are awaited one
                    // after another, so an exception here skips every later service, the host file
                    // update and the Redis step.
                    DatabaseHelper.FixDataForDefaultSite(ServiceConfig.SERVICE_APACHE, ServiceConfig.APACHE_PORT, ServiceConfig.SERVICE_GROUP_BASE, ServiceConfig.APACHE_DEFAULT_SSL_PORT);
                } else {
                    await PostInstall.ProcessPostUninstall(ServiceConfig.SERVICE_APACHE);
                }
                if (serviceNeedDefaultSite.Contains(ServiceConfig.SERVICE_MEMCACHED)) {
                    DatabaseHelper.FixDataForDefaultSite(ServiceConfig.SERVICE_MEMCACHED, ServiceConfig.MEMCACHED_PORT, ServiceConfig.SERVICE_GROUP_BASE, ServiceConfig.MEMCACHED_DEFAULT_SSL_PORT);
                } else {
                    await PostInstall.ProcessPostUninstall(ServiceConfig.SERVICE_MEMCACHED);
                }
                if (serviceNeedDefaultSite.Contains(ServiceConfig.SERVICE_NGINX)) {
                    DatabaseHelper.FixDataForDefaultSite(ServiceConfig.SERVICE_NGINX, ServiceConfig.NGINX_PORT, ServiceConfig.SERVICE_GROUP_BASE, ServiceConfig.NGINX_DEFAULT_SSL_PORT);
                } else {
                    await PostInstall.ProcessPostUninstall(ServiceConfig.SERVICE_NGINX);
                }
                if (serviceNeedDefaultSite.Contains(ServiceConfig.SERVICE_MYSQL)) {
                    DatabaseHelper.FixDataForDefaultSite(ServiceConfig.SERVICE_MYSQL, ServiceConfig.MYSQL_PORT, ServiceConfig.SERVICE_GROUP_BASE, ServiceConfig.MYSQL_DEFAULT_SSL_PORT);
                } else {
                    await PostInstall.ProcessPostUninstall(ServiceConfig.SERVICE_MYSQL);
                }
                if (serviceNeedDefaultSite.Contains(ServiceConfig.SERVICE_POSTGRESQL)) {
                    DatabaseHelper.FixDataForDefaultSite(ServiceConfig.SERVICE_POSTGRESQL, ServiceConfig.POSTGRESQL_PORT, ServiceConfig.SERVICE_GROUP_BASE, ServiceConfig.POSTGRESQL_DEFAULT_SSL_PORT);
                } else {
                    await PostInstall.ProcessPostUninstall(ServiceConfig.SERVICE_POSTGRESQL);
                }
                
                // This runs only after all five services are handled, whichever branch each one
                // took.
                await PostInstall.UpdateSystemHostFile();
                
                // 安全加固
                if (DatabaseHelper.IsServiceInstalled(ServiceConfig.SERVICE_REDIS, PackageManagerBase.RedisPathVersion)) {
                    // Installation is checked against RedisPathVersion as well as the service
                    // name. This branch only logs and may restart the service.
                    DebugLog.Log("修正默认的 Redis 配置，重启 Redis 服务以生效");
                    // 只重启正在运行的 Redis；已停止的在下次启动时读取修正后的配置
                    if (ServiceManager.GetServiceStatus(ServiceConfig.SERVICE_REDIS) == Models.ServiceStatus.Running) {
                        await ServiceManager.ManageServiceAsync(ServiceConfig.SERVICE_REDIS, ServiceConfig.SERVICE_RESTART, true);  
                    }
                } else {
                    DebugLog.Log("Redis 未安装，无需修正配置");
                }
                
            } catch (Exception ex) {
                DebugLog.Log("UpdatePackHelper::FixDataForDefaultSites 错误："+ex.Message);
            }
        }
    }
}
