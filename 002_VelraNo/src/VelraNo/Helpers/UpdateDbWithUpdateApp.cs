/*
 * Holds the database steps each app release needs, one static method per version. Each runs SQL
 * through DatabaseHelper or calls its helpers to change the services and config_files tables.
 */
namespace VelraNo.Helpers
{
    //因为每次更新都需要在数据库中进行处理，所以将执行数据库更新的方法统一放在这里。
    public static class UpdateDbWithUpdateApp
    {
        public static void UpdateTo1_5_0_2507()
        {
            // Replaces the NAS service row with MinIO and Meilisearch rows, both added as
            // disabled.
            DatabaseHelper.ExecuteSql(@"
                    -- 删除旧的 NAS 服务
                    DELETE FROM services WHERE name = 'NAS';

                    -- 插入新的 MinIO 服务
                    INSERT INTO services (name, enabled)
                    VALUES ('MinIO', FALSE);

                    -- 插入新的 Meilisearch 服务
                    INSERT INTO services (name, enabled)
                    VALUES ('Meilisearch', FALSE);
                ");
        }

        public static void UpdateTo1_6_0_2508()
        {
            DatabaseHelper.AddMinIOMeilisearchToService();
            DatabaseHelper.AddSimpleAcmeToService();
        }

        public static void UpdateTo1_7_0_2508()
        {
            // The copy must run before the delete in this same script, or the current config rows
            // are lost. OR IGNORE skips rows that would break a constraint of the backup table
            // instead of failing the script.
            DatabaseHelper.ExecuteSql("""
                -- 备份原始配置文件
                INSERT OR IGNORE INTO original_config_files (config_data, file_path, file_name, brief, module, service_name, service_type, service_version, service_edition)
                SELECT config_data, file_path, file_name, brief, module, service_name, service_type, service_version, service_edition
                FROM config_files;

                -- 清空现有的配置文件
                DELETE FROM config_files;
                """);

            DatabaseHelper.ExecuteSql("UPDATE services set enabled = 1 where name = 'Redis'");

            /*向 config_files 数据表中添加Caddy配置文件的记录。*/
            DatabaseHelper.AddCaddyConfigFilesToDB();
        }
    }
}
