using System;
using System.IO;

namespace Common.AutoUpdate.Helpers;

/// <summary>
/// 更新程序日志：写入程序目录下的 Crash/AutoUpdate.log，同时输出到控制台
/// </summary>
public static class LogHelper
{
    private static readonly object Sync = new();

    public static string LogPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Crash", "AutoUpdate.log");

    public static void Info(string message) => Write("INFO", message);

    public static void Error(string message) => Write("ERROR", message);

    private static void Write(string level, string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
        Console.WriteLine(line);
        try
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                File.AppendAllText(LogPath, line + Environment.NewLine);
            }
        }
        catch (IOException)
        {
            // 日志写不进去时不影响更新
        }
    }
}
