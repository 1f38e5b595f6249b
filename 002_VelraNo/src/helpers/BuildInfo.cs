using System.Reflection;

namespace VelraNo.Helpers
{
    /// <summary>
    /// 当前构建的版本信息（MigrationSystemV3 用作迁移上下文的版本）。
    /// </summary>
    public static class BuildInfo
    {
        private static readonly string _version =
            ((Assembly.GetEntryAssembly() ?? typeof(BuildInfo).Assembly).GetName().Version ?? new Version(0, 0, 0, 0)).ToString();

        /// <summary>
        /// 程序版本，如 "1.0.703.0"
        /// </summary>
        public static string Version => _version;

        /// <summary>
        /// 本构建写入数据库的数据包版本：与程序版本一致（AppInitializer 也以程序集版本记录 Version 元数据）
        /// </summary>
        public static string DatabasePackVersion => _version;
    }
}
