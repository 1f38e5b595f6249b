/*
 * Samples cumulative CPU counters twice, 500 ms apart, from a text file whose first matching line
 * holds them, and turns the differences into percentages. Each reading is parsed into a CpuTimes.
 * Only the deltas matter, so the time since boot cancels out.
 */
using VelraNo.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNo.Services.CpuInfoProvider
{
	internal class LinuxCpuInfoProvider : ICpuInfoProvider
	{
		private CpuTimes ReadCpuTimes()
		{
			// Takes the first line that starts with the prefix; an empty or missing result aborts
			// with an exception.
			string input = (from k in File.ReadLines(daa.eqy.cPk())
				where k.StartsWith(daa.eqy.DfX())
				select k).FirstOrDefault();
			if (string.IsNullOrEmpty(input))
			{
				throw new InvalidOperationException(daa.eqy.cPL());
			}
			// Splitting on spaces and tabs with empty entries removed tolerates runs of padding.
			// Field 0 is the label and fields 1–4 are parsed in order as user, nice, system and
			// idle.
			string[] array = input.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			CpuTimes cpuTimes = new CpuTimes();
			cpuTimes.User = long.Parse(array[1]);
			cpuTimes.Nice = long.Parse(array[2]);
			cpuTimes.System = long.Parse(array[3]);
			cpuTimes.Idle = long.Parse(array[4]);
			// Total is the sum of those four fields. For example, "x 100 20 30 850" gives 1000.
			cpuTimes.Total = array.Skip(1).Take(4).Select(long.Parse)
				.Sum();
			return cpuTimes;
		}
	
		public async Task<CpuModel> GetCpuUsageAsync()
		{
			CpuTimes cpuTime2 = ReadCpuTimes();
			await Task.Delay(500);
			CpuTimes cpuTime = ReadCpuTimes();
			long deltaTotal = cpuTime.Total - cpuTime2.Total;
			long deltaIdle = cpuTime.Idle - cpuTime2.Idle;
			long deltaUser = cpuTime.User - cpuTime2.User;
			long deltaSystem = cpuTime.System - cpuTime2.System;
			long deltaNice = cpuTime.Nice - cpuTime2.Nice;
			return new CpuModel
			{
				TotalPercentage = (float)Math.Round(100.0 * (double)(deltaTotal - deltaIdle) / (double)deltaTotal, 2),
				UserPercentage = (float)Math.Round(100.0 * (double)deltaUser / (double)deltaTotal, 2),
				SystemPercentage = (float)Math.Round(100.0 * (double)deltaSystem / (double)deltaTotal, 2),
				NicePercentage = (float)Math.Round(100.0 * (double)deltaNice / (double)deltaTotal, 2),
				IdlePercentage = (float)Math.Round(100.0 * (double)deltaIdle / (double)deltaTotal, 2),
				Timestamp = DateTime.Now
			};
		}
	}
}
