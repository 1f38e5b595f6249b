/*
 * Holds read-only directory path strings and a list of per-service settings, all assignable only
 * during construction.
 */
using System.Collections.Generic;

namespace VelraNo.ServiceProcessManager
{
    public partial class ServiceConfigData
    {
        public readonly string VelraNoAppPath;
        public readonly string VelraNoRootPath;
        public readonly string VelraNoPackagePath;
        public readonly string VelraNoEtcPath;
        public readonly string VelraNoLogPath;
        public readonly string VelraNoTmpPath;
        public readonly string VelraNoDatabasePath;

        /// <summary>
        /// Exposes the backing list itself, so callers can still add or remove entries.
        /// </summary>
        public List<ServiceConfig> ServiceConfigs => _ServiceConfigs;
        private readonly List<ServiceConfig> _ServiceConfigs;
    }
}
