/*
 * Builds the migration from schema version 2 to 3 for the sapi config_path row in settings_info.
 * It has one step, and that step is retryable, transactional and can be rolled back. The step's
 * SQL scripts and its two vhost path parameters are all set through the migration builder's fluent
 * chain.
 */
using System.Collections.Generic;
using VelraNo.Services;

namespace VelraNo.Migration.Migrations
{
    public class Migration_002
    {
        public static Core.IMigration Create()
        {
            // Both paths are resolved under AppSettings.basePath at the moment Create runs, so a
            // migration that is already built keeps these strings. The two paths differ only in
            // their last segment, vhost versus vhost-disabled.
            var vhostPath = Utils.PathConvertor.GetFullPath(AppSettings.basePath, "SAPI", "nginx", "conf", "velrano.demo", "vhost");
            var vhostDisabledPath = Utils.PathConvertor.GetFullPath(AppSettings.basePath, "SAPI", "nginx", "conf", "velrano.demo", "vhost-disabled");

            // The validation query counts the sapi config_path rows whose value is still empty,
            // and the rollback script writes that empty value back. Rollback therefore leaves the
            // row in the state the validation query counts.
            return Builders.MigrationBuilder.Create()
                .WithId("nginx_config_paths_fix_002")
                .IntroducedIn("1.34.4")
                .WithSchemaVersion(2, 3)
                .WithName("修复Nginx配置路径")
                .WithDescription("更新SAPI组件中的Nginx配置文件路径设置")
                .WithAuthor(AppSettings.organization)
                .AddStep<Steps.DatabaseSchemaMigrationStep>("validate-nginx-config-path")
                    .WithName("验证Nginx配置路径")
                    .WithDescription("验证Nginx配置路径设置是否正确应用")
                    .WithProperty(s => s.SqlScript, "SELECT value FROM settings_info WHERE keyname = 'config_path' AND instance = 'sapi' AND deleted_at IS NULL")
                    .WithProperty(s => s.Parameters, new Dictionary<string, object>
                    {
                        { "VhostPath", vhostPath },
                        { "VhostDisabledPath", vhostDisabledPath }
                    })
                    .WithProperty(s => s.ValidationSqlScript, "SELECT COUNT(*) FROM settings_info WHERE keyname = 'config_path' AND instance = 'sapi' AND deleted_at IS NULL AND value = ''")
                    .WithProperty(s => s.RollbackSqlScript, "UPDATE settings_info SET value = '' WHERE keyname = 'config_path' AND instance = 'sapi' AND deleted_at IS NULL")
                    .IsIdempotent(true)
                    .SupportsRollback(true)
                    .RequiresTransaction(true)
                    .WithMaxRetries(2)
                    .Done()
                .Build();
        }
    }
}
