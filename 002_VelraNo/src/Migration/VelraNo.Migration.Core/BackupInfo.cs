using System.ComponentModel.DataAnnotations;

namespace VelraNo.Migration.Core;

/// <summary>
/// Represents information about a backup including its type, location, and metadata
/// </summary>
public class BackupInfo
{
    /// <summary>
    /// Unique identifier for the backup
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Type of backup (Database, FileSystem, Configuration, or Full)
    /// </summary>
    public BackupType Type { get; set; }

    /// <summary>
    /// Full path to the backup file or directory
    /// </summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// Size of the backup in bytes
    /// </summary>
    public long Size { get; set; }

    /// <summary>
    /// Date and time when the backup was created
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Date and time when the backup expires and can be deleted (nullable for permanent backups)
    /// </summary>
    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Indicates whether the backup is compressed to save disk space
    /// </summary>
    public bool IsCompressed { get; set; }

    /// <summary>
    /// Checksum for data integrity verification (e.g., MD5, SHA256)
    /// </summary>
    public string? Checksum { get; set; }
}
