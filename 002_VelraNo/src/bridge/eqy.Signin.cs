namespace daa
{
    // String-table accessors called from the sign-in / licence files (ApiClient/, Services/Entitlement);
    // the table's data is not in the tree.
    internal partial class eqy
    {
        // AuthFailureClassifier.UnauthenticatedMessages: server "message" texts that mean the session is dead
        public static string CaR() => "Unauthenticated.";
        public static string Car() => "Token has expired";
        public static string CaS() => "Token is invalid";
        public static string Cas() => "Token not provided";
        public static string CaT() => "User not logged in";

        // AuthFailureNotifier.MessageKeyFor: alert texts (translation keys, shown as-is without a translation)
        public static string Cat() => "Your sign-in has expired. Please sign in again.";
        public static string CaU() => "Your account is not allowed to do this.";
        public static string Cau() => "The system clock looks wrong. Membership features are paused until it is corrected.";
        public static string CaV() => "The last sign-out did not finish. Please sign in again.";

        // AuthFailureNotifier.Notify: end of the log line after the alert key
        public static string aOa() => "";

        // NullableDateTimeConverter: JsonException text for an unreadable date, and the written format (round-trip, keeps the kind)
        public static string bgF() => "Unable to parse date: ";
        public static string aej() => "o";

        // MemoryClockIntegrityStore.Save: message of the simulated save failure
        public static string cDE() => "clock integrity store save failed";
    }
}
