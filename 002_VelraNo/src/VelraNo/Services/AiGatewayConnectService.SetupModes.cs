namespace VelraNo.Services;

public sealed partial class AiGatewayConnectService
{
    /// <summary>Which model inputs the Clients page's setup sheet shows for a client (its _setupModelInputMode).</summary>
    public static class SetupModelInputMode
    {
        public const string None = nameof(None);
        public const string ClaudeTiers = nameof(ClaudeTiers);
        public const string DualPrimarySmall = nameof(DualPrimarySmall);
        public const string ModelList = nameof(ModelList);
    }
}
