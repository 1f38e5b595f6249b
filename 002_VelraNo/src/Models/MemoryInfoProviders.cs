/*
 * Collects a snapshot of system memory into a MemoryModel through one of three platform-specific
 * providers. Each provider does its blocking work inside Task.Run and returns a new model stamped
 * with local time. The Windows provider queries the WMI operating-system and page-file classes and
 * sums process working sets. The Linux provider parses /proc/meminfo into a dictionary of byte
 * values and derives its figures from named keys. The macOS provider reads two sysctl values
 * through libc and parses shell output from vm_stat and vm.swapusage.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraNo.Models;

namespace VelraNo.Models
{
    // Windows 实现
    [SupportedOSPlatform("windows")]
    internal class WindowsMemoryInfoProvider : IMemoryInfoProvider
    {
        public async Task<MemoryModel> GetMemoryInfoAsync()
        {
            return await Task.Run(() =>
            {
                var memoryInfo = new MemoryModel();

                // 获取物理内存
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (var os in searcher.Get())
                    {
                        // WMI reports these counters in kilobytes. The first division is an
                        // integer division that truncates to whole megabytes, and the second gives
                        // gigabytes, so 16,777,216 KB becomes 16384 and then 16.0. If several rows
                        // come back, the last row's values stay.
                        memoryInfo.TotalMemory = Convert.ToUInt64(os["TotalVisibleMemorySize"]) / 1024 / 1024.0;
                        memoryInfo.AvailableMemory = Convert.ToUInt64(os["FreePhysicalMemory"]) / 1024 / 1024.0;
                        memoryInfo.UsedMemory = memoryInfo.TotalMemory - memoryInfo.AvailableMemory;
                        
                        // 计算内存压力（使用率百分比）
                        memoryInfo.MemoryPressure = Math.Round((memoryInfo.UsedMemory / memoryInfo.TotalMemory) * 100, 2);
                    }
                }

                // 获取应用程序内存
                memoryInfo.ApplicationMemory = GetApplicationMemory() / 1024 / 1024.0;
                
                memoryInfo.CompressedMemory = 0; // Windows 需要特殊 API 获取压缩内存信息

                // 获取页面文件信息
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PageFileUsage"))
                {
                    foreach (var pageFile in searcher.Get())
                    {
                        // Page-file sizes arrive in megabytes, so one division by 1024.0 gives
                        // gigabytes. The += adds up every page file, so 4096 MB and 2048 MB give a
                        // SwapTotal of 6.0.
                        memoryInfo.SwapTotal += Convert.ToUInt64(pageFile["AllocatedBaseSize"]) / 1024.0;
                        memoryInfo.SwapUsed += Convert.ToUInt64(pageFile["CurrentUsage"]) / 1024.0;
                    }
                }

                memoryInfo.Timestamp = DateTime.Now;
                return memoryInfo;
            });
        }

        /// <summary>
        /// Adds the working-set bytes of every process returned by Process.GetProcesses. The empty
        /// catch skips any process whose counter cannot be read, for example one that exited after
        /// enumeration, instead of failing the whole snapshot.
        /// </summary>
        private ulong GetApplicationMemory()
        {
            ulong appMemory = 0;
            var processes = Process.GetProcesses();
            foreach (var process in processes)
            {
                try
                {
                    appMemory += (ulong)process.WorkingSet64;
                }
                catch { }
            }
            return appMemory;
        }
    }

    // Linux 实现
    internal class LinuxMemoryInfoProvider : IMemoryInfoProvider
    {
        /// <summary>
        /// Bytes in one gibibyte; it turns the byte values stored in the dictionary into the
        /// model's gigabyte figures.
        /// </summary>
        private const double GB = 1024.0 * 1024 * 1024;
        /// <summary>
        /// Path of the meminfo file to parse. It is an instance field, so it can be changed before
        /// GetMemoryInfoAsync runs.
        /// </summary>
        internal string MemInfoPath = "/proc/meminfo";

        public async Task<MemoryModel> GetMemoryInfoAsync()
        {
            return await Task.Run(() =>
            {
                var memoryInfo = new MemoryModel();
                string[] memInfo = File.ReadAllText(MemInfoPath)
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries);

                var memValues = new System.Collections.Generic.Dictionary<string, ulong>();
                
                // 解析 /proc/meminfo
                foreach (var line in memInfo)
                {
                    // A line such as "MemTotal:       16384000 kB" splits into MemTotal, 16384000
                    // and kB. A line whose second token is not an unsigned number is dropped, and
                    // a repeated key keeps its last value.
                    var parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 2 && ulong.TryParse(parts[1], out ulong value))
                    {
                        // Every value is multiplied by 1024, including entries that have no kB
                        // unit.
                        memValues[parts[0]] = value * 1024; // 转换为字节
                    }
                }

                // 计算内存使用情况
                if (memValues.TryGetValue("MemTotal", out ulong totalMem))
                {
                    memoryInfo.TotalMemory = totalMem / GB;
                }

                // Used, available, pressure and application memory are filled only when all four
                // keys exist; otherwise they stay at zero.
                if (memValues.TryGetValue("MemAvailable", out ulong availMem) &&
                    memValues.TryGetValue("Cached", out ulong cached) &&
                    memValues.TryGetValue("Buffers", out ulong buffers) &&
                    memValues.TryGetValue("SReclaimable", out ulong sReclaimable))
                {
                    // MemAvailable already counts the reclaimable cache: used = total - available (GB, as Windows reports)
                    memoryInfo.UsedMemory = (totalMem - availMem) / GB;
                    // With MemTotal 16 GiB and MemAvailable 10 GiB, this gives 6.0 used, 10.0
                    // available and a pressure of 37.5. The application figure below subtracts in
                    // double so it cannot wrap below zero, and Math.Max clamps it; 3 GiB cached
                    // and 0.5 GiB buffers give 2.5.
                    memoryInfo.AvailableMemory = availMem / GB;
                    
                    // 计算内存压力（实际使用率）
                    memoryInfo.MemoryPressure = Math.Round((memoryInfo.UsedMemory / memoryInfo.TotalMemory) * 100, 2);
                    
                    // 应用程序内存 = 总内存 - 可用内存 - 缓存 - 缓冲区
                    memoryInfo.ApplicationMemory = Math.Max(0, (double)totalMem - availMem - cached - buffers) / GB;
                }

                // 获取压缩内存信息（如果可用）
                if (memValues.TryGetValue("Compressed", out ulong compressed))
                {
                    memoryInfo.CompressedMemory = compressed / GB;
                }

                // 获取交换空间信息
                if (memValues.TryGetValue("SwapTotal", out ulong swapTotal) &&
                    memValues.TryGetValue("SwapFree", out ulong swapFree))
                {
                    memoryInfo.SwapTotal = swapTotal / GB;
                    memoryInfo.SwapUsed = (swapTotal - swapFree) / GB;
                }

                memoryInfo.Timestamp = DateTime.Now;
                return memoryInfo;
            });
        }
    }

    // macOS 实现
    internal class MacOSMemoryInfoProvider : IMemoryInfoProvider
    {
        /// <summary>
        /// Native libc call that copies the named kernel value into oldp and writes its actual size
        /// back through oldlenp; a return value of 0 means success.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int sysctlbyname(
            string name,
            IntPtr oldp,
            ref ulong oldlenp,
            IntPtr newp,
            ulong newlen);

        /// <summary>
        /// Allocates unmanaged memory the size of T, lets the native call fill it, and copies it
        /// back into a T. On a non-zero return it yields default(T), which is 0 for the numeric
        /// types used here. The finally block frees the buffer in every case.
        /// </summary>
        private T sysctlbyname<T>(string name) where T : struct
        {
            ulong length = (ulong)Marshal.SizeOf<T>();
            IntPtr ptr = Marshal.AllocHGlobal((int)length);
            try
            {
                if (sysctlbyname(name, ptr, ref length, IntPtr.Zero, 0) == 0)
                {
                    return Marshal.PtrToStructure<T>(ptr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return default;
        }

        public async Task<MemoryModel> GetMemoryInfoAsync()
        {
            return await Task.Run(() =>
            {
                // 获取总物理内存
                ulong totalMemory = sysctlbyname<ulong>("hw.memsize");

                // 获取页面大小
                ulong pageSize = (ulong)sysctlbyname<int>("vm.pagesize");

                // 获取 vm_stat 的完整输出
                string[] vmStat = RunCommand("vm_stat").Split('\n', StringSplitOptions.RemoveEmptyEntries);
                
                // Page counts read from vm_stat; a line that is missing or does not parse leaves
                // its count at 0.
                ulong wiredPages = 0;
                ulong compressedPages = 0;
                ulong appPages = 0;
                
                foreach (var line in vmStat)
                {
                    // Only the wired, active and compressor lines are used. A line looks like
                    // "Pages active:   123456." and its number is the last token.
                    if (line.StartsWith("Pages wired down:"))
                        wiredPages = ParseVmStatValue(line);
                    else if (line.StartsWith("Pages active:"))
                        appPages = ParseVmStatValue(line);
                    else if (line.StartsWith("Pages occupied by compressor:"))
                        compressedPages = ParseVmStatValue(line);
                }

                // Page counts are multiplied by the vm.pagesize value to give bytes; for example,
                // 100000 pages of 16384 bytes are 1,638,400,000 bytes.
                ulong wiredMemory = wiredPages * pageSize;
                
                ulong compressedMemory = compressedPages * pageSize;
                
                ulong appMemory = appPages * pageSize;
                
                // 已用内存 = 应用程序内存 + 固定内存 + 压缩内存
                ulong usedMemory = appMemory + wiredMemory + compressedMemory;
                
                // 可用内存 = 总内存 - 已用内存
                ulong availableMemory = totalMemory > usedMemory ? totalMemory - usedMemory : 0;
                
                // vm.swapusage prints text such as "total = 2048.00M  used = 1024.00M  free =
                // ...". The regex captures total and used, and if it fails to match, both stay 0.
                var swapInfo = RunCommand("sysctl vm.swapusage");
                
                // 解析 swap 信息
                var swapRegex = new Regex(@"total = ([\d.]+[MG]).*used = ([\d.]+[MG])");
                var swapMatch = swapRegex.Match(swapInfo);
                ulong swapTotal = 0;
                ulong swapUsed = 0;
                
                if (swapMatch.Success)
                {
                    swapTotal = ParseMemoryValue(swapMatch.Groups[1].Value);
                    swapUsed = ParseMemoryValue(swapMatch.Groups[2].Value);
                }

                // Each byte count is turned into gigabytes and rounded to one decimal, so
                // 2147483648 bytes become 2.0.
                var memoryInfo = new MemoryModel
                {
                    TotalMemory = Math.Round(totalMemory / 1024.0 / 1024.0 / 1024.0, 1),    // 总物理内存
                    UsedMemory = Math.Round(usedMemory / 1024.0 / 1024.0 / 1024.0, 1),      // 已用内存
                    AvailableMemory = Math.Round(availableMemory / 1024.0 / 1024.0 / 1024.0, 1), // 可用内存
                    ApplicationMemory = Math.Round(appMemory / 1024.0 / 1024.0 / 1024.0, 1),  // 应用程序占用
                    WiredMemory = Math.Round(wiredMemory / 1024.0 / 1024.0 / 1024.0, 1),     // 固定内存
                    CompressedMemory = Math.Round(compressedMemory / 1024.0 / 1024.0 / 1024.0, 1), // 压缩内存
                    SwapTotal = Math.Round(swapTotal / 1024.0 / 1024.0 / 1024.0, 1),         // 交换分区总量
                    SwapUsed = Math.Round(swapUsed / 1024.0 / 1024.0 / 1024.0, 1),           // 交换分区已用
                    Timestamp = DateTime.Now
                };
                
                // 计算内存压力
                if (memoryInfo.TotalMemory > 0)
                {
                    // Pressure counts only wired plus compressed memory and is computed from the
                    // already rounded values. For example, 3.2 wired plus 1.8 compressed out of
                    // 16.0 total gives 31.25. A total of 0 leaves pressure at 0.
                    memoryInfo.MemoryPressure = Math.Round(((memoryInfo.WiredMemory + memoryInfo.CompressedMemory) / memoryInfo.TotalMemory) * 100, 2);
                }
                
                return memoryInfo;
            });
        }

        /// <summary>
        /// Parses the last whitespace-separated token, minus its trailing period, as an unsigned
        /// number; it returns 0 if that fails.
        /// </summary>
        private ulong ParseVmStatValue(string line)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 0 && ulong.TryParse(parts[parts.Length - 1].TrimEnd('.'), out ulong value))
                return value;
            return 0;
        }

        /// <summary>
        /// Turns a size such as "2048.00M" into bytes. The invariant culture makes the period the
        /// decimal point in any locale, and the K, M or G unit sets the scale, so 2048 × 1048576 =
        /// 2147483648. Input shorter than two characters or without a unit returns 0.
        /// </summary>
        private ulong ParseMemoryValue(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length < 2)
                return 0;
                
            var match = Regex.Match(value, @"(\d+\.?\d*)\s*([MGK])", RegexOptions.IgnoreCase);
            if (!match.Success)
                return 0;
                
            double size = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            string unit = match.Groups[2].Value.ToUpper();
            
            switch (unit)
            {
                case "K":
                    return (ulong)(size * 1024);
                case "M":
                    return (ulong)(size * 1024 * 1024);
                case "G":
                    return (ulong)(size * 1024 * 1024 * 1024);
                default:
                    return (ulong)size;
            }
        }

        /// <summary>
        /// Runs the command through bash -c and returns all of its standard output. The output is
        /// read to the end before WaitForExit, so a full pipe buffer cannot stall the child while
        /// the parent waits. Standard error is not captured.
        /// </summary>
        private string RunCommand(string command)
        {
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = $"-c \"{command}\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };
            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }
}
