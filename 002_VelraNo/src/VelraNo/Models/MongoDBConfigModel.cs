/*
 * Holds MongoDB settings as observable properties for binding; the version-taking constructor
 * fills the data directory and, on non-Windows systems, a socket file path from the major version.
 */
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;

namespace VelraNo.Models;

public partial class MongoDBConfigModel : ObservableObject
{
    [ObservableProperty]
    private string? _dbServerVersion = "";

    [ObservableProperty]
    private string? _port = "";

    [ObservableProperty]
    private string? _listen = "";

    [ObservableProperty]
    private string? _socket = "";

    [ObservableProperty]
    private string? _dataDir = "";

    [ObservableProperty]
    private string? _additionalParameters = "";

    public MongoDBConfigModel()
    {
    }

    public MongoDBConfigModel(string majorVersion)
    {
        // A null version is replaced with an empty string before building the "run/mongodb" data
        // path.
        DataDir = PathConvertor.CreateAndGetFullPathForConfig("run", "mongodb", (majorVersion ?? ""));

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Socket = "";

        }
        else
        {
            // For version "7" the file name is "mongodb-7.sock"; a null version gives
            // "mongodb-.sock".
            Socket = PathConvertor.CreateAndGetFullFilePathForConfig("tmp", "mongodb-" + majorVersion + ".sock");
        }
    }
}
