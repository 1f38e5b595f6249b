/*
 * Picks a memory provider once, in the constructor, based on the operating system the process runs
 * on, and forwards every snapshot request to that provider.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Models
{
    public class MemoryInfoService
    {
        private readonly IMemoryInfoProvider _provider;

        public MemoryInfoService()
        {
            // 根据操作系统选择合适的实现
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                _provider = new WindowsMemoryInfoProvider();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                _provider = new LinuxMemoryInfoProvider();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                _provider = new MacOSMemoryInfoProvider();
            }
            else
            {
                // Any other platform fails during construction, so every constructed instance
                // holds a provider.
                throw new NotSupportedException("不支持的操作系统平台");
            }
        }

        public async Task<MemoryModel> GetMemoryUsageAsync()
        {
            return await _provider.GetMemoryInfoAsync();
        }
    }
}
