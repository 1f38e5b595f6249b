namespace daa
{
    // Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
    // the accessors that WizardState, BridgeCloudflaredTunnelService and DnsModel call.
    internal partial class eqy
    {
        // WizardState.SelectedWebServer's default (the package step sets the chosen web server)
        public static string pF() => "?";
        public static string aus() => "?";
        public static string auT() => "?";
        public static string aut() => "?";
        public static string auU() => "?";
        public static string auu() => "?";
        public static string auV() => "?";
        public static string auv() => "?";
        public static string auW() => "?";
        public static string cdU() => "?";
        public static string cdu() => "?";
        public static string cdV() => "?";
        public static string cdv() => "?";
        public static string cdw() => "?";
        public static string cdW() => "?";
        public static string cdX() => "?";
        public static string cdx() => "?";
        public static string cdY() => "?";
        public static string cds() => "?";
        public static string cdT() => "?";
        public static string Ctj() => "?";
        public static string CtR() => "?";
        public static string cdt() => "?";
        public static string z() => "?";
        public static string bqC() => "?";
    }
}
