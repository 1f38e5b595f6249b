namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors that the AI gateway Channels page (AiGatewayChannelsViewModel and its rows) calls.
    internal partial class eqy
    {
        public static string Bkn() => "?";
        public static string CEG() => "?";
        public static string CWA() => "?";
        public static string CWB() => "?";
        public static string CWC() => "?";
        public static string CWD() => "?";
        public static string CWE() => "?";
        public static string CWF() => "?";
        public static string CWG() => "?";
        public static string CWH() => "?";
        public static string CWI() => "?";
        public static string CWJ() => "?";
        public static string CWK() => "?";
        public static string CWL() => "?";
        public static string CWM() => "?";
        public static string CWN() => "?";
        public static string CWa() => "?";
        public static string CWb() => "?";
        public static string CWc() => "?";
        public static string CWd() => "?";
        public static string CWe() => "?";
        public static string CWf() => "?";
        public static string CWg() => "?";
        public static string CWh() => "?";
        public static string CWi() => "?";
        public static string CWj() => "?";
        public static string CWk() => "?";
        public static string CWl() => "?";
        public static string CWm() => "?";
        public static string Cvy() => "?";
        public static string FS() => "?";
        public static string FY() => "?";
        public static string Fr() => "?";
        public static string Fy() => "?";
        public static string aFz() => "?";
        public static string aHS() => "?";
        public static string aHb() => "?";
        public static string aaM() => "?";
        public static string aal() => "?";
        public static string aam() => "?";
        public static string afA() => "?";
        public static string afB() => "?";
        public static string afC() => "?";
        public static string afD() => "?";
        public static string afE() => "?";
        public static string afF() => "?";
        public static string afa() => "?";
        public static string afb() => "?";
        public static string afc() => "?";
        public static string afd() => "?";
        public static string afe() => "?";
        public static string aff() => "?";
        public static string afg() => "?";
        public static string aha() => "?";
        public static string ajB() => "?";
        public static string ajH() => "?";
        public static string apC() => "?";
        public static string apc() => "?";
        public static string cyA() => "?";
        public static string cyJ() => "?";
        public static string cyK() => "?";
        public static string cyL() => "?";
        public static string cyh() => "?";
        public static string cyi() => "?";
        public static string cyj() => "?";
        public static string cyk() => "?";
        public static string wN() => "?";
    }
}
