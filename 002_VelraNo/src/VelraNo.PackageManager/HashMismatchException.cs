/*
 * Exception for a hash mismatch; DownloadRetryPolicy.IsRetryable treats it as retryable.
 */
using System;

namespace VelraNo.PackageManager;

public class HashMismatchException : Exception
{
    public HashMismatchException(string message) : base(message)
    {
    }
}
