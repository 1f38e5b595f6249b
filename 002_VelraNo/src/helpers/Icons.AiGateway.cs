namespace VelraNo.Helpers;

// Icon names bound by the views (Material Design icon kinds, as the gateway pages' other icon names:
// "Check", "MinusCircleOutline", "ApplicationOutline").
public static partial class Icons
{
    public const string Check = "Check";
    public const string X = "Close";
    public const string HelpCircle = "HelpCircleOutline";
    public const string Clock = "ClockOutline";
    public const string TriangleAlert = "AlertOutline";
    public const string Ban = "Cancel";
}
