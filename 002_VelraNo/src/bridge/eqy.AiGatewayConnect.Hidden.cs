namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors that the AI gateway connect service (AiGatewayConnectService pieces) calls.
    internal partial class eqy
    {
        public static string aGK() => "?";
        public static string aGk() => "?";
        public static string aHZ() => "?";
        public static string aKr() => "?";
        public static string aoF() => "?";
        public static string aoP() => "?";
        public static string aoo() => "?";
        public static string apG() => "?";
        public static string apH() => "?";
        public static string aqW() => "?";
        public static string aqX() => "?";
        public static string aqY() => "?";
        public static string aqZ() => "?";
        public static string aqt() => "?";
        public static string aqw() => "?";
        public static string aqx() => "?";
        public static string aqy() => "?";
        public static string boV() => "?";
        public static string caW() => "?";
        public static string caX() => "?";
        public static string caY() => "?";
        public static string cas() => "?";
        public static string cav() => "?";
        public static string caw() => "?";
        public static string cax() => "?";
        public static string cay() => "?";
    }
}
