namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors that AiGatewayStatisticsViewModel, TrendDrilldownRow and BoolToColorConverter call.
    internal partial class eqy
    {
        public static string DaS() => "?";
        public static string DBB() => "?";
        public static string wh() => "?";
        public static string cyI() => "?";
        public static string Daz() => "?";
        public static string Day() => "?";
        public static string DaZ() => "?";
        public static string DaY() => "?";
        public static string DBe() => "?";
        public static string DBd() => "?";
        public static string DBc() => "?";
        public static string DBb() => "?";
        public static string DBa() => "?";
        public static string DBE() => "?";
        public static string DBD() => "?";
        public static string DBC() => "?";
        public static string DBA() => "?";
        public static string CYn() => "?";
        public static string CYk() => "?";
        public static string CYO() => "?";
        public static string CIt() => "?";
        public static string CIT() => "?";
        public static string CIP() => "?";
        public static string CIM() => "?";
        public static string CIK() => "?";
        public static string afp() => "?";
        public static string afP() => "?";
        public static string aiu() => "?";
    }
}
