namespace daa
{
    // String-table accessors called from helpers/ (the table's data is not in the tree).
    internal partial class eqy
    {
        // StringObfuscator.Deobfuscate's join separator, and empty defaults elsewhere
        public static string Px() => "";
    }
}
