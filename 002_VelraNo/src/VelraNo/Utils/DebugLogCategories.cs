namespace VelraNo.Utils;

/// <summary>Categories that DebugLog.Log callers pass in place of their member name.</summary>
public static class DebugLogCategories
{
    public const string Wizard = "Wizard";
}
