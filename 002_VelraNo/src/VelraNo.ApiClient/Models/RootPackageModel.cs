using System.Text.Json.Serialization;
using VelraNo.Models.Api;

namespace VelraNo.ApiClient.Models;

/// <summary>The package catalogue (package/available, /api/v1/packages): every package with its versions.</summary>
public class RootPackageModel : IDecodableData
{
    [JsonPropertyName("packages")]
    public List<PackageModel> Packages { get; set; } = new();
}

/// <summary>A package of the catalogue: its service name and the versions that can be installed.</summary>
public class PackageModel
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("versions")]
    public List<PackageVersionModel> Versions { get; set; } = new();
}

/// <summary>One installable version: where to download it and the SHA-256 of the archive.</summary>
public class PackageVersionModel
{
    [JsonPropertyName("display_name")]
    public string DisplayName { get; set; } = string.Empty;

    [JsonPropertyName("major_version")]
    public string MajorVersion { get; set; } = string.Empty;

    [JsonPropertyName("latest_version")]
    public string LatestVersion { get; set; } = string.Empty;

    [JsonPropertyName("download_url")]
    public string DownloadUrl { get; set; } = string.Empty;

    [JsonPropertyName("file_name")]
    public string FileName { get; set; } = string.Empty;

    [JsonPropertyName("hash")]
    public string Hash { get; set; } = string.Empty;

    [JsonPropertyName("can_uninstall")]
    public bool CanUninstall { get; set; } = true;
}
