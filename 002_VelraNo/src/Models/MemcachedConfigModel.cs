/*
 * Holds the Memcached settings as observable string properties with starting defaults of 64
 * memory, port 11211, loopback listen address, 4 threads and 1024 connections.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>Configuration of the Memcached service.</summary>
    public partial class MemcachedConfigModel : ObservableObject
    {
        public MemcachedConfigModel() : base()
        {
        }

        [ObservableProperty]
        string _memory = "64";

        [ObservableProperty]
        string _port = "11211";

        [ObservableProperty]
        string _listen = "127.0.0.1";

        [ObservableProperty]
        string _threads = "4";

        [ObservableProperty]
        string _connections = "1024";
    }
}
