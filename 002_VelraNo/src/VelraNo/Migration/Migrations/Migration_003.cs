/*
 * Builds the migration from schema version 3 to 4, which picks up where the version 2 to 3
 * migration in Migration_002 ends, and regenerates the web server vhost configuration for the
 * built-in velrano.demo site. The first step is a SQL check that website row 1 is built in, not
 * deleted and has a non-empty domain name. The second step is not transactional: it looks the site
 * up by domain, picks the template for the configured web server and saves the rendered file. That
 * step reports success for a missing site or an unknown server type, and failure only when an
 * exception is thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;
using VelraNo.Services;

namespace VelraNo.Migration.Migrations
{
    public class Migration_003
    {
        public static Core.IMigration Create()
        {
            return Builders.MigrationBuilder.Create()
                .WithId("vhost_config_regeneration_003")
                .IntroducedIn("1.34.4")
                .WithSchemaVersion(3, 4)
                .WithName("虚拟主机配置重新生成")
                .WithDescription("重新生成默认虚拟主机的Web服务器配置文件")
                .WithAuthor(AppSettings.organization)
                .AddStep<Steps.DatabaseSchemaMigrationStep>("validate-vhost-domain")
                    .WithName("验证虚拟主机域名")
                    .WithDescription("验证默认虚拟主机域名是否存在和可访问")
                    .WithProperty(s => s.SqlScript, "SELECT domainname FROM websites_info WHERE id = 1 AND builtin = 1 AND deleted_at IS NULL")
                    .WithProperty(s => s.Parameters, new Dictionary<string, object>
                    {
                        { "ExpectedDomain", "velrano.demo" }
                    })
                    .WithProperty(s => s.ValidationSqlScript, "SELECT COUNT(*) FROM websites_info WHERE id = 1 AND builtin = 1 AND deleted_at IS NULL AND LENGTH(domainname) > 0")
                    .WithProperty(s => s.RollbackSqlScript, "")
                    .IsIdempotent(true)
                    .SupportsRollback(true)
                    .RequiresTransaction(true)
                    .WithMaxRetries(2)
                    .Done()
                .AddStep<Steps.DataMigrationStep>("regenerate-webserver-configs")
                    .WithName("重新生成Web服务器配置")  
                    .WithDescription("重新生成所有Web服务器的虚拟主机配置文件")
                    .WithProperty(s => s.CustomDataProcessor, async (context) =>
                    {
                        // Any exception from the lookups, the template rendering or the file write
                        // is caught here and becomes a Failure result that keeps the exception
                        // object.
                        try
                        {
                            context.Logger.LogInformation("开始重新生成Web服务器配置");

                            // 获取默认虚拟主机信息
                            var defaultWebsite = Helpers.DatabaseHelper.GetWebsiteByDomain("velrano.demo");
                            
                            // A missing default site is treated as nothing to do, so the step
                            // returns Success rather than Failure.
                            if (defaultWebsite == null)
                            {
                                context.Logger.LogWarning("未找到默认虚拟主机，跳过配置生成");
                                return MigrationStepResult.Success("未找到默认虚拟主机，跳过配置重新生成");
                            }

                            // 获取当前使用的Web服务器
                            var webServer = Helpers.DatabaseHelper.GetSettingValueByName("current_webserver") ?? "NGINX";
                            
                            // webServer falls back to NGINX when the setting lookup returns null,
                            // so the switch below always gets a non-null string.
                            context.Logger.LogInformation($"当前Web服务器: {webServer}");

                            // 根据当前Web服务器重新生成配置
                            switch (webServer.ToUpper())
                            {
                                // The switch matches on ToUpper, so a stored value such as nginx
                                // or Nginx selects this case. Each case renders the default site
                                // with one server's template and awaits the file write before it
                                // logs.
                                case "NGINX":
                                    await ConfigHelper.ConfFileWriter.SaveConfFile(
                                        ConfigTemplate.NginxTemplate.VHostTemplate(defaultWebsite));
                                    context.Logger.LogInformation("Nginx配置文件重新生成完成");
                                    break;

                                case "APACHE":
                                    await ConfigHelper.ConfFileWriter.SaveConfFile(
                                        ConfigTemplate.ApacheTemplate.VHostTemplate(defaultWebsite));
                                    context.Logger.LogInformation("Apache配置文件重新生成完成");
                                    break;

                                case "CADDY":
                                    await ConfigHelper.ConfFileWriter.SaveConfFile(
                                        ConfigTemplate.CaddyTemplate.VhostTemplate(defaultWebsite));
                                    context.Logger.LogInformation("Caddy配置文件重新生成完成");
                                    break;

                                // An unrecognised server name writes no file and only logs a
                                // warning, and control still reaches the Success return below.
                                default:
                                    context.Logger.LogWarning($"未知的Web服务器类型: {webServer}");
                                    break;
                            }
                            
                            context.Logger.LogInformation("Web服务器配置重新生成完成");
                            return MigrationStepResult.Success("Web服务器配置文件重新生成成功");
                        }
                        catch (Exception ex)
                        {
                            context.Logger.LogError(ex, "重新生成Web服务器配置失败");
                            return MigrationStepResult.Failure($"配置重新生成失败: {ex.Message}", ex);
                        }
                    })
                    .IsIdempotent(true)
                    .SupportsRollback(false)
                    .RequiresTransaction(false)
                    .WithMaxRetries(1)
                    .Done()
                .Build();
        }
    }
}
