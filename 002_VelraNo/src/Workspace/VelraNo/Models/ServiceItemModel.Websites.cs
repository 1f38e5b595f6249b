using System;
using System.Diagnostics;
using System.IO;
using VelraNo.Utils;

namespace VelraNo.Models
{
    // Members that the website monitor (WebsiteMonitorViewModel) calls.
    public partial class ServiceItemModel
    {
        /// <summary>Opens a log file in the desktop's viewer (xdg-open on Linux).</summary>
        public static void OpenLogFile(string path)
        {
            if (!File.Exists(path))
            {
                DebugLog.Log($"Log file not found: {path}", nameof(OpenLogFile), "Workspace/VelraNo/Models/ServiceItemModel.Websites.cs");
                return;
            }

            try
            {
                if (OperatingSystem.IsLinux())
                    Process.Start("xdg-open", path);
                else
                    Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Opening {path} failed: {ex.Message}", nameof(OpenLogFile), "Workspace/VelraNo/Models/ServiceItemModel.Websites.cs");
            }
        }
    }
}
