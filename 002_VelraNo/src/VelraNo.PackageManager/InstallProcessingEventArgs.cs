/*
 * Event data carrying one file path, exposed unchanged as zipFilePath.
 */
using System;

namespace VelraNo.PackageManager;

public class InstallProcessingEventArgs(string filePath) : EventArgs
{
    public string zipFilePath { get; } = filePath;
}
