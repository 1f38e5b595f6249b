namespace VelraNo.Utils;

/// <summary>What a page shows for a value it does not know (yet).</summary>
public static class EnvDash
{
    public const string UnknownString = "-";
}
