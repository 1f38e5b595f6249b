/*
 * Reads the host CPU load counters through native host_statistics and compares each reading with
 * the one kept from the previous call. The first call primes that baseline. Each call waits 900 ms
 * before sampling, and the first call waits another 100 ms beforehand. Any failure is logged and
 * reported as a TotalPercentage of -1.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.CpuInfoProvider;

internal class MacCpuInfoProvider : ICpuInfoProvider
{
	/// <summary>
	/// Four 32-bit fields in the order user, system, idle, nice, matching
	/// CpuStateUser..CpuStateNice (0..3). The native call fills them in that order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	private struct HostCpuLoadInfo
	{
		public uint User;

		public uint System;

		public uint Idle;

		public uint Nice;
	}

	private const int KernSuccess = 0;

	private const int CpuStateUser = 0;

	private const int CpuStateSystem = 1;

	private const int CpuStateIdle = 2;

	private const int CpuStateNice = 3;

	private const int HostCpuLoadInfoFlavor = 3;

	/// <summary>
	/// Reading from the previous call. It stays null until the first call, and each call replaces
	/// it with its own sample.
	/// </summary>
	private CpuTimes _lastCpuTimes;

	[DllImport("libc", EntryPoint = "mach_host_self", SetLastError = true)]
	private static extern nint MachHostSelf();

	[DllImport("libc", EntryPoint = "host_statistics", SetLastError = true)]
	private static extern int HostStatistics(nint host, int flavor, nint hostInfo, ref uint count);

	public async Task<CpuModel> GetCpuUsageAsync()
	{
		try
		{
			if (_lastCpuTimes == null)
			{
				_lastCpuTimes = ReadCpuTimes();
				await Task.Delay(100);
			}
			// The delta spans from the previous call's read to this one. That is at least 900 ms,
			// or about 1000 ms on the first call.
			CpuTimes last = _lastCpuTimes;
			await Task.Delay(900);
			CpuTimes current = ReadCpuTimes();
			_lastCpuTimes = current;
			long totalDelta2 = current.Total - last.Total;
			// A zero or negative total delta cannot serve as a divisor. In that case the result is
			// reported as fully idle, with no timestamp set.
			if (totalDelta2 <= 0)
			{
				return new CpuModel
				{
					TotalPercentage = 0f,
					UserPercentage = 0f,
					SystemPercentage = 0f,
					NicePercentage = 0f,
					IdlePercentage = 100f
				};
			}
			long idleDelta = current.Idle - last.Idle;
			long userDelta = current.User - last.User;
			long systemDelta = current.System - last.System;
			long niceDelta = current.Nice - last.Nice;
			return new CpuModel
			{
				TotalPercentage = Math.Max(0f, (float)Math.Round(100.0 * (double)(totalDelta2 - idleDelta) / (double)totalDelta2, 1)),
				UserPercentage = Math.Max(0f, (float)Math.Round(100.0 * (double)userDelta / (double)totalDelta2, 1)),
				SystemPercentage = Math.Max(0f, (float)Math.Round(100.0 * (double)systemDelta / (double)totalDelta2, 1)),
				NicePercentage = Math.Max(0f, (float)Math.Round(100.0 * (double)niceDelta / (double)totalDelta2, 1)),
				IdlePercentage = Math.Max(0f, (float)Math.Round(100.0 * (double)idleDelta / (double)totalDelta2, 1)),
				Timestamp = DateTime.Now
			};
		}
		catch (Exception ex)
		{
			DebugLog.Log(daa.eqy.Dfx() + ex.Message + daa.eqy.aNw(), daa.eqy.DfW(), daa.eqy.Dfw());
			return new CpuModel
			{
				TotalPercentage = -1f // Indicates an error
			};
		}
	}

	private CpuTimes ReadCpuTimes()
	{
		HostCpuLoadInfo stats = default(HostCpuLoadInfo);
		// The count is given in 32-bit integers: the 16-byte struct divided by 4 gives 4.
		uint count = (uint)(Marshal.SizeOf(stats) / 4);
		// Unmanaged buffer for the native call to fill. The finally block frees it even when a
		// non-zero result throws.
		nint ptr = Marshal.AllocHGlobal(Marshal.SizeOf(stats));
		try
		{
			int result = HostStatistics(MachHostSelf(), 3, ptr, ref count);
			if (result != 0)
			{
				throw new Win32Exception(result, daa.eqy.cPl() + result);
			}
			stats = Marshal.PtrToStructure<HostCpuLoadInfo>(ptr);
			CpuTimes cpuTime = new CpuTimes();
			cpuTime.User = stats.User;
			cpuTime.Nice = stats.Nice;
			cpuTime.System = stats.System;
			cpuTime.Idle = stats.Idle;
			cpuTime.Total = stats.User + stats.Nice + stats.System + stats.Idle;
			return cpuTime;
		}
		finally
		{
			Marshal.FreeHGlobal(ptr);
		}
	}
}
