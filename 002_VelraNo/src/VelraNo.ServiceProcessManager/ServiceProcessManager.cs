/*
 * Carries the outcome of a service operation, success flag, process id as text and error details,
 * with two factory methods that build the success and failure forms.
 */
using Avalonia.Threading;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ServiceProcessManager;

public class ServiceOperationResult
{
    public bool Success { get; set; }
    public string? Pid { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ServiceStandardError { get; set; }
    public string? ServiceName { get; set; }

    /// <summary>
    /// A null process id leaves Pid null; otherwise the number is stored as its ToString text, so
    /// 4120 becomes "4120".
    /// </summary>
    public static ServiceOperationResult Ok(int? processId = null) =>
        new() { Success = true, Pid = processId?.ToString() };
    /// <summary>
    /// ServiceName is left unset by both factories.
    /// </summary>
    public static ServiceOperationResult Fail(string message, string? stdErr = null) =>
        new() { Success = false, ErrorMessage = message, ServiceStandardError = stdErr };
}
