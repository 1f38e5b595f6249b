/*
 * Appends timestamped debug lines to Logs/velrano_debug.log under the app base path, and only
 * while AppSettings.DebugOpen is true. Each line records the wall-clock time, the milliseconds
 * since the previous Log call, and the milliseconds since the first Log call. It also records the
 * caller's file name and member name, and any extra arguments. Static state is shared by every
 * caller. A lock serializes only the file write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using VelraNo.Services;

namespace VelraNo.Utils;

public static partial class DebugLog
{
    // 一个计时器，用于跟踪与上一次日志调用的时间间隔
    private static readonly Stopwatch _stopwatch = new Stopwatch();
    // 存储上一次日志的时间戳
    private static DateTime _lastLogTime = DateTime.MinValue;
    // 设置日志文件名
    static string item = "velrano_debug.log";
    // 标志位，指示计时器是否已启动
    private static bool mInit = false;
    
    /// <summary>
    /// 封装日志记录功能，支持记录消息、调用方法名和文件路径
    /// </summary>
    /// <param name="message">日志消息内容</param>
    /// <param name="memberName">自动获取调用方法名</param>
    /// <param name="filePath">自动获取文件路径</param>
    public static void Log(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", params object[] methodParameters)
    {
        // The first call starts the stopwatch and seeds the last-log time, so its interval is 0 ms
        // and its "atAPP" value is counted from this call, not from process start.
        if (!mInit)
        {
            _stopwatch.Start();
            mInit = true;
            _lastLogTime = DateTime.Now;
        }
        
        DateTime now = DateTime.Now;
        
        // 计算与上一次日志的时间间隔
        TimeSpan intervalSinceLastLog = TimeSpan.Zero;
        if (_lastLogTime != DateTime.MinValue)
        {
            intervalSinceLastLog = now - _lastLogTime;
        }
        
        // 获取类名（去除文件扩展名）
        string className = GetClassName(filePath);
        
        // 解析方法参数
        string paramsString = GetParametersString(methodParameters);
        
        // 时间戳信息
        var timestamp = $"{now:yyyy-MM-dd HH:mm:ss}";
        // The interval is rounded to whole milliseconds, for example 1234.6 ms prints as "diff
        // 1235ms".
        var diffInfo = $"diff {intervalSinceLastLog.TotalMilliseconds:0}ms";
        // The line is built even when logging is disabled; only the write is skipped.
        var beginAtInfo = $"atAPP {_stopwatch.ElapsedMilliseconds}ms";
        
        // 新的日志格式
        var formattedMessage = $"{timestamp} - {diffInfo} - {beginAtInfo} | {className}.{memberName}{paramsString}:{message}";
        
        // 将日志消息写入文件
        WriteLogToFile(formattedMessage);
        
        // 更新最后日志时间
        _lastLogTime = now;
    }
    
    /// <summary>
    /// 将调用方法提供的参数转换为简易的字符串
    /// </summary>
    private static string GetParametersString(object[] parameters)
    {
        // With no extra arguments nothing follows the member name. With arguments 1 and 2 the line
        // reads "Class.Member1, 2:message", with no brackets.
        if (parameters.Length == 0)
        {
            return "";
        }
        
        return string.Join(", ", parameters);
    }
    
    private static string GetClassName(string filePath)
    {
        // 获取文件名（不包括路径和扩展名）
        if (string.IsNullOrEmpty(filePath))
        {
            // An empty caller path yields the label "Unknown".
            return "Unknown";
        }
        
        // For example "/src/Utils/DebugLog.cs" becomes "DebugLog".
        return Path.GetFileNameWithoutExtension(filePath);
    }

    private static void WriteLogToFile(string message)
    {
        try
        {
            // Reading the setting sits inside try, so any exception from the settings turns
            // logging off for that call instead of propagating.
            if (!AppSettings.DebugOpen)
            {
                return;
            }
        }
        catch
        {
            return;
        }

        string customPath = Path.Combine(AppSettings.basePath, "Logs", item);

        // 可选：加锁防止多线程冲突
        lock (_lockObject)
        {
            // I/O failures inside the lock are swallowed, so a log write never throws to the
            // caller.
            try
            {
                // 确保日志目录存在
                var dir = Path.GetDirectoryName(customPath);
                if (dir != null)
                {
                    // CreateDirectory does nothing if the Logs folder already exists.
                    Directory.CreateDirectory(dir);
                }

                // 写入日志文件
                using (StreamWriter writer = new StreamWriter(customPath, true, System.Text.Encoding.UTF8))
                {
                    // The file is opened in append mode for each message and closed right after,
                    // so each line is on disk when Log returns.
                    writer.WriteLine(message);
                }
            }
            catch (Exception)
            {
                // 忽略日志写入异常，避免影响正常程序运行
            }
        }
    }

    // 用于线程同步的静态锁对象
    private static readonly object _lockObject = new object();
}
