namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors that the AI gateway Clients page (AiGatewayClientsViewModel) calls.
    internal partial class eqy
    {
        public static string BMK() => "?";
        public static string CWy() => "?";
        public static string aGO() => "?";
        public static string cZO() => "?";
        public static string cZP() => "?";
        public static string cZQ() => "?";
        public static string cZR() => "?";
        public static string cZS() => "?";
        public static string cZT() => "?";
        public static string cZU() => "?";
        public static string cZo() => "?";
        public static string cZp() => "?";
        public static string cZq() => "?";
        public static string cZr() => "?";
        public static string cZs() => "?";
        public static string cZt() => "?";
    }
}
