/*
 * Builds a flat JSON object with current CPU, memory and disk usage, plus network figures when
 * asked. The CPU, memory and disk reads start together and are awaited as a group. Each read is
 * wrapped so that a failure gives an empty model or list instead of an exception, so those three
 * sections are always written. Network is read afterwards, and only when requested. A network
 * failure is added as a message to an "errors" array rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNo.Models;
using System.Text.Json.Nodes;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Collects local CPU, memory and disk usage, plus optionally the public IP
/// and bandwidth, into one flat JSON body.
/// </summary>
internal static class PublicStatsCollector
{
    /// <summary>
    /// The CPU service is one static instance shared by every call, while the memory, disk and
    /// network services are created anew on each call.
    /// </summary>
    private static readonly CpuInfoService s_cpuInfo = new();

    public static async Task<System.Text.Json.Nodes.JsonObject> BuildPublicStatsBodyAsync(
        bool includePerCore,
        bool includeNetwork)
    {
        var now = DateTime.UtcNow;
        var nowIso = now.ToString(VelraNo.Server.Bridge.ApiConstants.TimestampFormat);

        var cpuTask = GetCpuUsageSafelyAsync();
        var memTask = GetMemoryUsageSafelyAsync();
        var diskTask = GetDiskModelsSafelyAsync();

        // The three helpers catch their own exceptions, so this await does not throw from them,
        // and the Result reads below never block because every task has already completed.
        await Task.WhenAll(cpuTask, memTask, diskTask);

        var cpu = cpuTask.Result;
        var memory = memTask.Result;
        var disks = diskTask.Result;

        var body = new JsonObject
        {
            ["timestamp"] = nowIso,
            ["version"] = 1,
        };

        var cpuModel = new JsonObject
        {
            ["total"] = FiniteOrZero(cpu.TotalPercentage),
            ["user"] = FiniteOrZero(cpu.UserPercentage),
            ["system"] = FiniteOrZero(cpu.SystemPercentage),
            ["idle"] = FiniteOrZero(cpu.IdlePercentage),
        };
        if (includePerCore)
        {
            // The "list" array holds a single entry, the total percentage, rather than one value
            // per core.
            cpuModel["list"] = new JsonArray { FiniteOrZero(cpu.TotalPercentage) };
        }

        body["cpu"] = cpuModel;

        // Gigabyte figures become byte counts with a 1024-based multiplier, so 1.5 GB is written
        // as 1610612736.
        var memoryModel = new JsonObject
        {
            ["total"] = BytesFromGigabyteDouble(memory.TotalMemory),
            ["used"] = BytesFromGigabyteDouble(memory.UsedMemory),
            ["available"] = BytesFromGigabyteDouble(memory.AvailableMemory),
            ["usedPercent"] = FiniteOrZero(memory.MemoryPressure),
        };

        body["memory"] = memoryModel;

        // Sizes are summed across all disks. An empty list, such as the one returned after a
        // failed disk read, leaves every total at 0, and usedPercent is then 0 as well.
        double diskTotalGB = 0, diskUsedGB = 0, diskFreeGB = 0;
        foreach (var d in disks)
        {
            diskTotalGB += d.TotalSize;
            diskUsedGB += d.UsedSize;
            diskFreeGB += d.FreeSize;
        }
        var diskModel = new JsonObject
        {
            ["total"] = BytesFromGigabyteDouble(diskTotalGB),
            ["used"] = BytesFromGigabyteDouble(diskUsedGB),
            ["available"] = BytesFromGigabyteDouble(diskFreeGB),
            ["usedPercent"] = FiniteOrZero(ComputeUsedPercent(diskTotalGB, diskFreeGB)),
        };

        body["disk"] = diskModel;

        if (includeNetwork)
        {
            try
            {
                // The using declaration disposes the network service when the try block ends,
                // including when GetNetworkUsageAsync throws.
                using var netInfoService = new NetworkInfoService();
                var network = await netInfoService.GetNetworkUsageAsync();
                body["network"] = new JsonObject
                {
                    ["publicIpv4"] = network.IpAddress ?? "",
                    ["upload"] = BytesFromKilobyteLong(network.UploadSpeed),
                    ["download"] = BytesFromKilobyteLong(network.DownloadSpeed),
                };
            }
            catch (Exception ex)
            {
                // Nothing earlier adds an "errors" entry, so this lookup finds none and a new
                // array is attached. The null check would reuse an existing array if one were
                // present.
                var errors = body["errors"] as JsonArray;
                if (errors == null)
                {
                    errors = new JsonArray();
                    body["errors"] = errors;
                }
                errors.Add(JsonValue.Create("network unavailable: " + ex.Message));
            }
        }

        return body;
    }

    /// <summary>
    /// Convert a value expressed in GB into a byte count.
    /// </summary>
    private static long BytesFromGigabyteDouble(double gb) =>
        (long)Math.Round(gb * 1024.0 * 1024.0 * 1024.0);

    /// <summary>
    /// Kilobytes use a 1024 multiplier, so an upload of 5 is written as 5120.
    /// </summary>
    private static long BytesFromKilobyteLong(long networkKb) => networkKb * 1024L;

    private static double ComputeUsedPercent(double totalGb, double availableGb)
    {
        // The negated comparison also rejects NaN totals, because NaN > 0 is false. For example, a
        // total of 100 with 25 available gives 75.
        if (!(totalGb > 0)) return 0;
        return (totalGb - availableGb) / totalGb * 100.0;
    }

    /// <summary>
    /// Returns the value unchanged, or 0 for NaN/Infinity.
    /// </summary>
    private static double FiniteOrZero(double v)
    {
        if (!double.IsFinite(v)) return 0;
        return v;
    }

    /// <summary>
    /// Read the memory snapshot. Returns an empty model on failure.
    /// </summary>
    private static async Task<MemoryModel> GetMemoryUsageSafelyAsync()
    {
        try
        {
            var memService = new MemoryInfoService();
            var pressure = await memService.GetMemoryUsageAsync();
            return pressure;
        }
        catch (Exception)
        {
            return new MemoryModel();
        }
    }

    /// <summary>
    /// Read the CPU usage snapshot. Returns an empty model on failure.
    /// </summary>
    private static async Task<CpuModel> GetCpuUsageSafelyAsync()
    {
        try
        {
            var cpu = await s_cpuInfo.GetCpuUsageAsync();
            return cpu;
        }
        catch (Exception)
        {
            return new CpuModel();
        }
    }

    /// <summary>
    /// Read disk models from HardDiskInfoService.
    /// Returns an empty list on failure.
    /// </summary>
    private static async Task<List<HardDiskModel>> GetDiskModelsSafelyAsync()
    {
        try
        {
            var diskService = new HardDiskInfoService();
            var disks = await diskService.GetHardDiskModelAsync();
            return disks;
        }
        catch (Exception)
        {
            return new List<HardDiskModel>();
        }
    }
}
