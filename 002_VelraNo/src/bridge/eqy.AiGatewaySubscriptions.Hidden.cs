namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors that AiGatewaySubscriptionAccountsViewModel and its views call.
    internal partial class eqy
    {
        public static string BkK() => "?";
        public static string CYR() => "?";
        public static string CYS() => "?";
        public static string CYq() => "?";
        public static string CYr() => "?";
        public static string DBN() => "?";
        public static string DBO() => "?";
        public static string DBP() => "?";
        public static string DBQ() => "?";
        public static string DBS() => "?";
        public static string DBU() => "?";
        public static string DBV() => "?";
        public static string DBW() => "?";
        public static string DBX() => "?";
        public static string DBY() => "?";
        public static string DBZ() => "?";
        public static string DBm() => "?";
        public static string DBn() => "?";
        public static string DBo() => "?";
        public static string DBp() => "?";
        public static string DBq() => "?";
        public static string DBr() => "?";
        public static string DBs() => "?";
        public static string DBt() => "?";
        public static string DBu() => "?";
        public static string DBv() => "?";
        public static string DBx() => "?";
        public static string DBy() => "?";
        public static string DbA() => "?";
        public static string DbB() => "?";
        public static string DbC() => "?";
        public static string Dba() => "?";
        public static string Dbb() => "?";
        public static string DgB() => "?";
        public static string Dgb() => "?";
        public static string aDJ() => "?";
        public static string aHW() => "?";
        public static string aHX() => "?";
        public static string aHY() => "?";
        public static string aHx() => "?";
        public static string afk() => "?";
        public static string afn() => "?";
        public static string aru() => "?";
        public static string boL() => "?";
        public static string cZe() => "?";
        public static string cct() => "?";
    }
}
