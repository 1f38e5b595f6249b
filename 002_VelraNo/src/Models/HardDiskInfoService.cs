/*
 * Chooses one disk provider at construction by checking the running OS in the order Windows,
 * Linux, macOS, and forwards every query to it, so callers get the same list shape on each
 * platform. On any other platform the constructor throws NotSupportedException and no instance is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelraNo.Models.Hardware;

namespace VelraNo.Models
{
    /// <summary>
    /// Models.HardDiskInfoService 服务类
    /// </summary>
    public class HardDiskInfoService
    {
        private readonly IHardDiskProvider _provider;

        public HardDiskInfoService()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _provider = new WindowsHardDiskProvider();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _provider = new LinuxHardDiskProvider();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                _provider = new MacOSHardDiskProvider();
            }
            else
            {
                throw new NotSupportedException("Unsupported platform");
            }
        }

        /// <summary>
        /// Models.HardDiskInfoService.GetHardDiskModelAsync 方法
        /// </summary>
        /// <returns>Task<List<HardDiskModel>></returns>
        public async Task<List<HardDiskModel>> GetHardDiskModelAsync()
        {
            // The provider's list is returned as is, with no caching here, so each call reaches
            // the provider again.
            return await _provider.GetHardDiskModelAsync();
        }
    }
}
