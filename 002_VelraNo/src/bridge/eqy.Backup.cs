namespace daa
{
    // String-table accessors called from BackupSettingsModel (the table's data is not in the tree).
    internal partial class eqy
    {
        // default backup folder under the app's base path
        public static string aJD() => "backup";

        // BackupFrequency values (stored in backup_conf_data; the bridge compares them lower-cased): daily shows no
        // picker, weekly the week list, monthly the day picker
        public static string aua() => "Daily";
        public static string auB() => "Weekly";
        public static string aub() => "Monthly";

        // default retention (days) of the automatic cleanup
        public static string sl() => "7";

        // default backup time
        public static string bQR() => "02:00";

        // labels of the frequency list (Monthly, Weekly, Daily)
        public static string bQr() => "Monthly";
        public static string bQS() => "Weekly";
        public static string bQs() => "Daily";

        // labels of the week list, values 1..7
        public static string bQT() => "Monday";
        public static string bQt() => "Tuesday";
        public static string bQU() => "Wednesday";
        public static string bQu() => "Thursday";
        public static string bQV() => "Friday";
        public static string bQv() => "Saturday";
        public static string bQW() => "Sunday";
    }
}
