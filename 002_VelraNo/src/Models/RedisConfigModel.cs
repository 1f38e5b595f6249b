using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>Configuration of the Redis service (rendered into redis.conf).</summary>
    public partial class RedisConfigModel : ObservableObject
    {
        public RedisConfigModel() : base()
        {
        }

        // bind
        [ObservableProperty]
        string _ip = "127.0.0.1";

        // protected-mode yes|no
        [ObservableProperty]
        string _protectedMode = "yes";

        [ObservableProperty]
        string _port = "6379";

        // Whether requirepass is written, with Password as its value.
        [ObservableProperty]
        bool _requirepass;

        [ObservableProperty]
        string _password = string.Empty;

        // loglevel debug|verbose|notice|warning
        [ObservableProperty]
        string _loglevel = "notice";
    }
}
