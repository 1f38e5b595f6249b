/*
 * Measures CPU usage from the system idle, kernel and user times, kept in fields between calls.
 * The constructor takes the first sample. Each call reads a new sample and turns the differences
 * into shares. The very first call samples again after 200 ms, so it never reports against a stale
 * constructor baseline.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;


namespace VelraNo.Services.CpuInfoProvider
{
	internal class WindowsCpuInfoProvider : ICpuInfoProvider, IDisposable
	{
		[DllImport("kernel32.dll", EntryPoint = "GetSystemTimes")]
		private static extern bool GetSystemTimes(out long idleTime, out long kernelTime, out long userTime);
	
		/// <summary>
		/// Cumulative times from the latest sample. Each call overwrites them, and they become the
		/// baseline for the next call.
		/// </summary>
		private long _idleTime;
	
		private long _kernelTime;
	
		private long _userTime;
	
		private bool _isFirstCall = true;
	
		private bool _disposed;
	
		public WindowsCpuInfoProvider()
		{
			GetSystemTimes(out _idleTime, out _kernelTime, out _userTime);
		}
	
		public async Task<CpuModel> GetCpuUsageAsync()
		{
			try
			{
				long previousIdle = _idleTime;
				long previousKernel = _kernelTime;
				long previousUser = _userTime;
				GetSystemTimes(out _idleTime, out _kernelTime, out _userTime);
				if (_isFirstCall)
				{
					_isFirstCall = false;
					await Task.Delay(200);
					// The recursive call treats the sample just taken as its baseline, so the
					// deltas cover about 200 ms.
					return await GetCpuUsageAsync();
				}
				// The deltas were fixed by the read above, so this delay only postpones the
				// return.
				await Task.Delay(200);
				long idleDelta = _idleTime - previousIdle;
				long kernelDelta = _kernelTime - previousKernel;
				long userDelta = _userTime - previousUser;
				// Kernel time is treated as including idle time, which is why total is kernel plus
				// user and system is kernel minus idle. For example, idle 600, kernel 800 and user
				// 200 give a total of 1000 and shares of 40% busy, 20% user, 20% system and 60%
				// idle.
				long totalDelta = kernelDelta + userDelta;
				float totalPercentage = (float)(100.0 - 100.0 * (double)idleDelta / (double)totalDelta);
				float userPercentage = (float)(100.0 * (double)userDelta / (double)totalDelta);
				float systemPercentage = (float)(100.0 * (double)(kernelDelta - idleDelta) / (double)totalDelta);
				float idlePercentage = (float)(100.0 * (double)idleDelta / (double)totalDelta);
				return new CpuModel
				{
					TotalPercentage = totalPercentage,
					UserPercentage = userPercentage,
					SystemPercentage = systemPercentage,
					IdlePercentage = idlePercentage,
					Timestamp = DateTime.Now
				};
			}
			catch (Exception ex)
			{
				DebugLog.Log(daa.eqy.Dfv() + ex.Message, daa.eqy.DfW(), daa.eqy.Dfw());
				return new CpuModel();
			}
		}
	
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	
		/// <summary>
		/// Only records disposal; no resources are held to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
			}
		}
	}
}
