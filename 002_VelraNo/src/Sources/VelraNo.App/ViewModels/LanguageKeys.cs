namespace VelraNo.ViewModels;

// Language keys (Assets/Strings/<lang>.json) of the messages of MemcachedConfigViewModel.
public static partial class LanguageKeys
{
    public const string OperationSuccess = "OperationSuccess";
    public const string ServiceRestarted = "ServiceRestarted";
    public const string ServiceRestartFailed = "ServiceRestartFailed";
    public const string DetailedError = "DetailedError";
}
