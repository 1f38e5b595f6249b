namespace VelraNo.Migration.Steps
{
    /// <summary>
    /// FileSystemMigrationStep 支持的文件系统操作
    /// </summary>
    public enum FileSystemOperationType
    {
        CreateDirectory,
        CopyFile,
        CopyDirectory,
        MoveFile,
        MoveDirectory,
        DeleteFile,
        DeleteDirectory
    }
}
