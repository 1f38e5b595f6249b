namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides: the string table's data is not in the
    // tree, so these accessors give "?" (nothing is decoded). Callers: the CPU providers (VelraNo/VelraNo/Cpu), CpuModel,
    // CpuInfoService, HardDiskModel.
    internal partial class eqy
    {
        public static string aNw() => "?";
        public static string bqa() => "?";
        public static string bqA() => "?";
        public static string bqb() => "?";
        public static string bqB() => "?";
        public static string bqH() => "?";
        public static string bQz() => "?";
        public static string bQZ() => "?";
        public static string Cj() => "?";
        public static string cPk() => "?";
        public static string cPl() => "?";
        public static string cPL() => "?";
        public static string Dfv() => "?";
        public static string Dfw() => "?";
        public static string DfW() => "?";
        public static string Dfx() => "?";
        public static string DfX() => "?";
    }
}
