/*
 * Decides whether a failed download attempt should be retried and how long to wait first, using a
 * fixed three-step backoff schedule.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;

namespace VelraNo.PackageManager;

public static class DownloadRetryPolicy
{
    public const int MaxRetries = 3;

    private static readonly TimeSpan[] BackoffSchedule =
    {
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(5),
        TimeSpan.FromSeconds(10)
    };

    /// <summary>
    /// Clamps out-of-range counts to the ends of the schedule. For example, 0 gives 2 s, 2 gives 5
    /// s, and 7 gives 10 s.
    /// </summary>
    public static TimeSpan GetBackoffDelay(int retriesUsed)
    {
        if (retriesUsed < 1)
        {
            return BackoffSchedule[0];
        }
        if (retriesUsed > BackoffSchedule.Length)
        {
            return BackoffSchedule[^1];
        }
        return BackoffSchedule[retriesUsed - 1];
    }

    /// <summary>
    /// Only the top-level exception type is matched here, not its inner exceptions.
    /// TaskCanceledException counts as retryable because it derives from
    /// OperationCanceledException.
    /// </summary>
    public static bool IsRetryable(Exception ex)
    {
        return ex switch
        {
            HashMismatchException => true,
            HttpRequestException hre => IsRetryableHttp(hre.StatusCode),
            IOException => true,
            InvalidDataException => true,
            OperationCanceledException => true,
            _ => false
        };
    }

    /// <summary>
    /// Walks the whole InnerException chain, so a 416 response wrapped inside another exception is
    /// still detected.
    /// </summary>
    public static bool IsRangeNotSatisfiable(Exception ex)
    {
        for (Exception? current = ex; current != null; current = current.InnerException)
        {
            if (current is HttpRequestException { StatusCode: HttpStatusCode.RequestedRangeNotSatisfiable })
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsRetryableHttp(HttpStatusCode? code)
    {
        // A null status means no HTTP status was recorded, for example after a connection failure,
        // and such cases are treated as retryable.
        if (code == null)
        {
            return true;
        }
        return (int)code.Value >= 500
               || code == HttpStatusCode.RequestTimeout
               || code == HttpStatusCode.RequestedRangeNotSatisfiable
               || code == HttpStatusCode.TooManyRequests;
    }
}
