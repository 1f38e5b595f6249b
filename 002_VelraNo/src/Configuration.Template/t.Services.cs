namespace VelraNo
{
    // String table of the Scriban template engines (MySQL, Ollama, Ngrok, Node.js): e.a(n) returns the
    // literal at index n. The table's data is not in the tree; the literals below are the template keys,
    // file names and folders the engines' call sites imply.
    public static partial class t
    {
        public static partial class e
        {
            public static string a(int n) => n switch
            {
                // Shared by the engines
                102 => "/",
                43962 => "\\",
                106401 => "config",
                70605 => "paths",
                3420 => "etc",
                36510 => "packages",
                15086 => "data",
                63864 => "logs",
                60405 => "tmp",

                // MySqlTemplateEngine: globals
                33313 => "server_name",
                70644 => "major_version",
                53250 => "is_windows",
                7637 => "is_macos",
                12307 => "is_mysql",
                65000 => "is_mariadb",
                8763 => "is_mysql57_not_latest",
                52392 => "utc_offset",
                29977 => "arch",
                18072 => "my.ini",
                27776 => "Engines.MySQL.my.ini.scriban",
                // MySqlTemplateEngine: config
                21010 => "port",
                8304 => "bind_address",
                909 => "root_user",
                8351 => "root_password",
                37470 => "socket",
                5318 => "datadir",
                44541 => "slow_query_log_file",
                18572 => "key_buffer_size",
                45963 => "max_allowed_packet",
                4670 => "table_open_cache",
                45985 => "sort_buffer_size",
                4726 => "net_buffer_length",
                45937 => "read_buffer_size",
                4698 => "read_rnd_buffer_size",
                45960 => "myisam_sort_buffer_size",
                4677 => "thread_cache_size",
                45981 => "query_cache_size",
                4688 => "tmp_table_size",
                45941 => "bulk_insert_buffer_size",
                4679 => "max_connections",
                45952 => "max_connect_errors",
                4689 => "open_files_limit",
                45961 => "innodb_buffer_pool_size",
                45949 => "innodb_log_buffer_size",
                4742 => "innodb_flush_log_at_trx_commit",
                45979 => "innodb_lock_wait_timeout",
                4660 => "myisamchk_read_buffer",
                45964 => "myisamchk_write_buffer",
                4690 => "slow_query_log",
                45615 => "long_query_time",
                45947 => "log_queries_not_using_indexes",
                38854 => "server_id",
                46030 => "skip_external_locking",
                46136 => "explicit_defaults_for_timestamp",
                8548 => "additional_parameters",
                // MySqlTemplateEngine: paths
                28593 => "basedir",
                46237 => "log_error",
                46140 => "-error.log",
                50274 => "pid_file",
                40332 => "-",
                34248 => ".pid",
                45416 => "innodb_data_home_dir",
                50601 => "innodb_log_group_home_dir",

                // OllamaTemplateEngine
                57341 => ":",
                8335 => "ollama.conf",
                36632 => "ollama-server.conf",
                18013 => "0.0.0.0:11434",
                65100 => "Engines.Ollama.ollama.conf.scriban",
                21003 => "debug",
                49182 => "flash_attention",
                46917 => "kv_cache_type",
                17164 => "gpu_overhead",
                2400 => "host",
                45438 => "keep_alive",
                37143 => "llm_library",
                13346 => "load_timeout",
                16908 => "max_loaded_models",
                32239 => "max_queue",
                20981 => "models",
                16330 => "nohistory",
                50366 => "noprune",
                2417 => "num_parallel",
                8667 => "domain",
                16333 => "origins",
                50367 => "sched_spread",
                16329 => "multiuser_cache",
                30795 => "http_proxy",
                30796 => "https_proxy",
                18034 => "no_proxy",

                // NgrokTemplateEngine
                70370 => "ngrok.yml",
                9388 => "etc/ngrok",
                43027 => "Engines.Ngrok.ngrok.yml.scriban",
                23160 => "auth_token",
                16525 => "local_domain",
                44485 => "external_domain",
                62264 => "domains",

                // NodejsTemplateEngine
                34131 => "npmrc",
                15962 => "etc",
                42501 => ".yarnrc",
                34657 => "Engines.Nodejs.npmrc.scriban",
                56533 => "Engines.Nodejs.yarnrc.scriban",
                42845 => "registry",
                7019 => "cache",
                53972 => "prefix",
                1713 => "registry",
                55963 => "cache_folder",
                49162 => "global_folder",

                _ => throw new System.ArgumentOutOfRangeException(nameof(n), n, "No literal for this string-table index")
            };
        }
    }
}
