namespace VelraNo.Services;

// Stand-in returning a fixed placeholder for strings that the code hides (Text.Lowercase("…") holds encoded
// names: CrushConfigStore's folder, file and temp suffix); no data to decode is in the tree.
internal static class Text
{
    public static string Lowercase(string encoded) => "?";
}
