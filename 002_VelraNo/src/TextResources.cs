namespace VelraNo
{
    /// <summary>Texts and names used by the custom controls and converters.</summary>
    public static class TextResources
    {
        public static string Yes() => "yes";

        public static string No() => "no";

        public static string SelectFolderTitle() => "Select folder";

        public static string OnPointerPressedPropertyName() => "OnPointerPressed";
    }
}
