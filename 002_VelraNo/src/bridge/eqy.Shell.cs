namespace daa
{
    // String-table accessors called from the shell (main window) files; the table's data is not in the tree.
    internal partial class eqy
    {
        // MessageViewModel: PropertyChanged name of Text
        public static string aed() => "Text";

        // MessageViewModel.ManageLifetimeAsync: log line when a message is cancelled (text, member name, file name)
        public static string Crz() => "Message '";
        public static string CSA() => "' was cancelled before its display time ended";
        public static string CSa() => "ManageLifetimeAsync";
        public static string CSB() => "MessageViewModel";
    }
}
