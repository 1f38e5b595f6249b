/*
 * Collects per-volume capacity figures on three operating systems, each provider building a list
 * of HardDiskModel entries inside Task.Run so the caller's thread is not blocked. The Windows
 * provider reads DriveInfo directly, the Linux provider runs df through bash and parses its
 * columns, and the macOS provider runs diskutil with plist output and walks its XML key and value
 * pairs. Every provider logs exceptions through DebugLog and returns a list instead of throwing.
 * Sizes are in 1024^3-byte units on Windows, in the units df -BG prints on Linux, and in decimal
 * 10^9-byte units on macOS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using VelraNo.Utils;

namespace VelraNo.Models.Hardware
{
    internal class WindowsHardDiskProvider : IHardDiskProvider
    {
        private const double BytesToGigabytes = 1.0 / (1024 * 1024 * 1024);

        /// <summary>
        /// Models.Hardware.WindowsHardDiskProvider.GetHardDiskModelAsync 方法
        /// </summary>
        /// <returns>Task<List<HardDiskModel>></returns>
        public async Task<List<HardDiskModel>> GetHardDiskModelAsync()
        {
            // 使用DriveInfo获取磁盘信息
            return await Task.Run(() =>
            {
                // Declared outside the try so that drives already added are still returned if
                // enumeration fails partway.
                var disks = new List<HardDiskModel>();

                try
                {
                    foreach (var drive in DriveInfo.GetDrives())
                    {
                        // Reading the size or label of a drive that is not ready, such as an empty
                        // removable drive, throws, so such drives are skipped.
                        if (drive.IsReady)
                        {
                            // Sizes are divided by 1024^3 and left unrounded, and only the
                            // percentage is rounded to two places. Example: TotalSize 107374182400
                            // and AvailableFreeSpace 26843545600 give 100 total, 25 free, 75 used
                            // and 75.00 percent. A zero TotalSize yields 0 percent instead of a
                            // division by zero.
                            var disk = new HardDiskModel
                            {
                                Name = drive.Name,
                                Label = drive.VolumeLabel,
                                FileSystem = drive.DriveFormat,
                                TotalSize = drive.TotalSize / (1024.0 * 1024 * 1024),
                                FreeSize = drive.AvailableFreeSpace / (1024.0 * 1024 * 1024),
                                UsedSize = (drive.TotalSize - drive.AvailableFreeSpace) / (1024.0 * 1024 * 1024),
                                UsagePercentage = Math.Round(drive.TotalSize > 0 
                                    ? (double)(drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize * 100 
                                    : 0.0, 2)
                            };
                            disks.Add(disk);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message is logged and the partial list is returned instead of the
                    // exception propagating.
                    DebugLog.Log($"Error getting disk information: {ex.Message}");
                }

                return disks;
            });
        }
    }

    internal class LinuxHardDiskProvider : IHardDiskProvider
    {
        /// <summary>
        /// Models.Hardware.LinuxHardDiskProvider.GetHardDiskModelAsync 方法
        /// </summary>
        /// <returns>Task<List<HardDiskModel>></returns>
        public async Task<List<HardDiskModel>> GetHardDiskModelAsync()
        {
            return await Task.Run(() =>
            {
                var disks = new List<HardDiskModel>();

                try
                {
                    // The whole output is parsed in one pass, and if the process cannot be started
                    // the catch leaves the empty list in place.
                    disks = ParseDf(ExecuteCommand("df -BG -T"));
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Error getting Linux disk information: {ex.Message}");
                }

                return disks;
            });
        }

        // 解析 df -BG -T 的输出: Filesystem Type Size Used Avail Use% Mounted-on
        internal static List<HardDiskModel> ParseDf(string result)
        {
            var disks = new List<HardDiskModel>();
            // RemoveEmptyEntries drops blank lines, and any trailing carriage return is removed
            // later by Trim.
            var lines = result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 1; i < lines.Length; i++) // 跳过标题行
            {
                var line = lines[i].Trim();
                if (string.IsNullOrEmpty(line)) continue;

                // Columns are split on runs of spaces or tabs. A line with fewer than six fields
                // is ignored, and the mount point column after the percentage is never read.
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 6)
                {
                    // The -T flag inserts the type as the second column, which puts size, used,
                    // available and percentage at indexes 2 through 5.
                    var fileSystem = parts[1];
                    
                    // 过滤掉特殊文件系统类型
                    if (IsSpecialFileSystem(fileSystem))
                        continue;
                        
                    // Example row "/dev/sda1 ext4 98G 40G 53G 43% /" gives Name /dev/sda1,
                    // TotalSize 98, UsedSize 40, FreeSize 53 and UsagePercentage 43. Label is not
                    // set on Linux.
                    var disk = new HardDiskModel
                    {
                        Name = parts[0],
                        FileSystem = fileSystem,
                        TotalSize = ParseSize(parts[2]),
                        UsedSize = ParseSize(parts[3]),
                        FreeSize = ParseSize(parts[4]),
                        UsagePercentage = ParsePercentage(parts[5])
                    };
                    disks.Add(disk);
                }
            }
            return disks;
        }

        private static double ParseSize(string sizeStr)
        {
            try
            {
                // Only trailing G characters are stripped, and any text that still fails to parse
                // becomes 0 instead of aborting the row.
                return double.Parse(sizeStr.TrimEnd('G'));
            }
            catch
            {
                return 0;
            }
        }

        private static double ParsePercentage(string percentStr)
        {
            try
            {
                // A percentage field of "-" or other non-numeric text yields 0.
                return double.Parse(percentStr.TrimEnd('%'));
            }
            catch
            {
                return 0;
            }
        }

        // 判断是否为特殊文件系统类型
        private static bool IsSpecialFileSystem(string fileSystem)
        {
            // 过滤掉常见的特殊文件系统类型
            var specialFileSystems = new[] { "devtmpfs", "tmpfs", "sysfs", "proc", "devpts" };
            // Matching is exact and case-sensitive, so any type outside these five names is kept.
            return specialFileSystems.Contains(fileSystem);
        }

        // 执行Linux命令 (df, 用于获取磁盘空间信息)
        private string ExecuteCommand(string command)
        {
            // The command goes to bash -c wrapped in double quotes, so the command text must not
            // contain double quotes itself. Only standard output is redirected.
            var process = new Process()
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
            // Output is read to the end before waiting for exit, because waiting first could block
            // once the child fills the pipe buffer.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    internal class MacOSHardDiskProvider : IHardDiskProvider
    {
        /// <summary>
        /// Models.Hardware.MacOSHardDiskProvider.GetHardDiskModelAsync 方法
        /// </summary>
        /// <returns>Task<List<HardDiskModel>></returns>
        public async Task<List<HardDiskModel>> GetHardDiskModelAsync()
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Empty output yields an empty list without any XML parsing.
                    var result = ExecuteCommand("diskutil list -plist");
                    
                    if (string.IsNullOrEmpty(result))
                    {
                        return new List<HardDiskModel>();
                    }

                    XDocument doc = XDocument.Parse(result);
                    // A plist stores each value as the element after its key element, so the disk
                    // array is the sibling node after the AllDisksAndPartitions key. A missing key
                    // or a non-element sibling gives null.
                    var entries = doc.Descendants("key").FirstOrDefault(e => e.Value == "AllDisksAndPartitions")?.NextNode as XElement;

                    if (entries == null)
                    {
                        return new List<HardDiskModel>();
                    }

                    // 获取所有磁盘条目
                    var wholeDiskEntries = entries
                        .Elements("dict").Where(HasDiskProperties)
                        .GroupBy(GetDiskProperty);

                    List<HardDiskModel> disks = new List<HardDiskModel>();

                    // Entries without a Properties dictionary are dropped, and the rest are
                    // grouped by the VolumeName inside that dictionary. Entries with no VolumeName
                    // share one group whose key is null.
                    foreach (var group in wholeDiskEntries)
                    {
                        // One entry is picked per group: the one mounted at /Volumes/Recovery,
                        // else the one mounted at /, else any with a mount point outside
                        // /Volumes/. A group with none of these is skipped.
                        var diskEntry = group.FirstOrDefault(IsPreferredVolume) ??
                                       group.FirstOrDefault(IsMainVolume) ??
                                       group.FirstOrDefault(HasValidMountPoint);

                        if (diskEntry != null)
                        {
                            var diskSizeStr = GetProperty(diskEntry, "TotalSize");
                            // TotalSize and FreeSpace are read from the entry's own keys, not from
                            // its Properties dictionary. A missing or unparsable TotalSize leaves
                            // 0, and the entry is skipped.
                            long.TryParse(diskSizeStr, out long diskTotalSize);

                            if (diskTotalSize > 0)
                            {
                                var diskFreeSpaceStr = GetProperty(diskEntry, "FreeSpace");
                                // A missing FreeSpace leaves 0, so the volume is reported as fully
                                // used.
                                long.TryParse(diskFreeSpaceStr, out long diskFreeSpace);

                                long diskUsedSpace = diskTotalSize - diskFreeSpace;

                                // Decimal gigabytes: TotalSize 500000000000 and FreeSpace
                                // 200000000000 give 500 total, 300 used, 200 free and 60.0
                                // percent. Sizes are rounded to two places and the percentage to
                                // one.
                                double totalGB = diskTotalSize / 1_000_000_000.0;
                                double usedGB = diskUsedSpace / 1_000_000_000.0;
                                double freeGB = diskFreeSpace / 1_000_000_000.0;
                                double usagePercentage = totalGB > 0 ? (usedGB / totalGB) * 100 : 0;

                                // The null-key group built from entries without a VolumeName gets
                                // the fixed fallback label.
                                string diskLabel = group.Key ?? "未知磁盘";

                                var mountPoint = GetProperty(diskEntry, "MountPoint");
                                // Example: /Volumes/Recovery becomes Recovery, / stays /, and an
                                // absent mount point is shown as /.
                                var diskName = GetMountPointWithoutPrefix(mountPoint);
                                disks.Add(new HardDiskModel
                                {
                                    Name = diskName,
                                    Label = diskLabel,
                                    TotalSize = Math.Round(totalGB, 2),
                                    UsedSize = Math.Round(usedGB, 2),
                                    FreeSize = Math.Round(freeGB, 2),
                                    UsagePercentage = Math.Round(usagePercentage, 1)
                                });
                            }
                        }
                    }

                    return disks;
                    
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"Error getting macOS disk information: {ex.Message}");
                    // Any exception, including malformed XML, is logged and an empty list is
                    // returned.
                    return new List<HardDiskModel>();
                }
            });
        }

        // 获取嵌套属性节点中卷标的文本值
        private string? GetDiskProperty(XElement node)
        {
            // Takes two lookups, first the Properties dictionary and then its VolumeName value. A
            // null at either step gives null.
            return GetProperty(GetProperty(node), "VolumeName");
        }

        // 获取节点的嵌套属性节点
        private XElement? GetProperty(XElement node)
        {
            return node.Elements("key")
                .FirstOrDefault(e => e.Value == "Properties")?
                .NextNode as XElement;
        }

        // 获取指定属性名的文本值
        private string? GetProperty(XElement? node, string propertyName)
        {
            if (node == null)
                return null;

            // Returns the text of the element after the first key with this name. If that element
            // is a nested dictionary, its descendant text is concatenated.
            return (node.Elements("key")
                .FirstOrDefault(e => e.Value == propertyName)?
                .NextNode as XElement)?.Value;
        }

        private string GetMountPointWithoutPrefix(string? mountPoint)
        {
            if (string.IsNullOrEmpty(mountPoint))
                return "/";
                
            // 使用正则表达式去掉挂载点路径的前缀
            var regex = new Regex(@"^\/Volumes\/(.*)");
            // Only a leading /Volumes/ is removed, and any other path is returned unchanged.
            var match = regex.Match(mountPoint);
            
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            
            return mountPoint;
        }

        // 判断是否为需要过滤掉的挂载点
        private bool IsExcludedMountPoint(string mountPoint)
        {
            // True for any /Volumes/ path except /Volumes/Recovery, so HasValidMountPoint accepts
            // only mount points outside /Volumes/ plus that one path.
            return mountPoint.StartsWith("/Volumes/") &&
                   mountPoint != "/Volumes/Recovery";
        }

        private bool HasDiskProperties(XElement node)
        {
            return GetProperty(node) != null;
        }

        // 按卷标分组处理磁盘信息，优先选择首选卷，其次是主卷，再次是有MountPoint的磁盘
        private bool IsPreferredVolume(XElement node)
        {
            return GetProperty(node, "MountPoint") == "/Volumes/Recovery";
        }

        private bool IsMainVolume(XElement node)
        {
            return GetProperty(node, "MountPoint") == "/";
        }

        private bool HasValidMountPoint(XElement node)
        {
            // The null-forgiving operator holds because the first condition has already rejected
            // null and empty mount points.
            return !string.IsNullOrEmpty(GetProperty(node, "MountPoint")) &&
                      !IsExcludedMountPoint(GetProperty(node, "MountPoint")!);
        }

        // 执行macOS命令 (diskutil list -plist, 用于获取磁盘空间信息)
        private string ExecuteCommand(string command)
        {
            var process = new Process()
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
