namespace daa
{
    // String-table accessors called from MongoDBConfigViewModel (the table's data is not in the tree).
    internal partial class eqy
    {
        // setting key: <service>_<version>_config (as PostgreSQLConfigViewModel and BridgeConfigReadService build it)
        public static string CSb() => "mongodb_config";
        public static string pm() => "_";
        public static string aeQ() => "_config";

        // separators: "MongoDB 7.0", "<minute> <hour> …", "<text>: <error>"
        public static string pO() => " ";
        public static string WK() => ": ";
        public static string CLK() => "\n";

        // service action of ServiceManager.ManageServiceAsync / ManageWebServer
        public static string Qp() => "restart";

        // data folder run/mongodb/<version> and socket tmp/mongodb-<version>.sock (as MongoDBConfigModel builds them)
        public static string bhm() => "run/mongodb";
        public static string Mf() => "tmp";
        public static string bhL() => "mongodb-";
        public static string bRU() => ".sock";

        // language keys and their fallbacks
        public static string pn() => "MSG_SERVICE";
        public static string ctM() => "Service";
        public static string csg() => "MSG_SERVICE_RESTART_SUCCESS";
        public static string ctm() => "restarted";
        public static string csH() => "MSG_SERVICE_RESTART_ERROR";
        public static string ctN() => "Restart failed";
        public static string cGP() => "COMMON_ERROR_INFO";
        public static string Ckx() => "Error details";

        // log sources and texts
        public static string vX() => "MongoDB.Load";
        public static string CSf() => "MongoDB.Validate";
        public static string CtG() => "MongoDB.Save";
        public static string CSc() => "MongoDBConfigViewModel";
        public static string aji() => "[MongoDB] ";
        public static string CSC() => ": settings reset to the defaults.";
        public static string CSD() => ": settings loaded from the database.";
        public static string CSd() => ": saved settings are not valid JSON (";
        public static string CSE() => "), using the defaults.";
        public static string CSe() => ": no saved settings, using the defaults.";
        public static string CSF() => ": empty data folder set to ";
        public static string CSG() => ": empty socket set to ";
        public static string CSg() => ": patched settings saved.";
        public static string cVf() => ": saving the configuration.";
        public static string cVG() => ": rendering mongodb.conf from the template.";
        public static string cVg() => ": config file ";
        public static string cVH() => ": settings JSON of length ";
        public static string cVb() => " stored.";
        public static string cVh() => ": settings found in the database.";
        public static string cVI() => ": settings not found in the database after saving.";
        public static string cVi() => ": all done.";
        public static string cVJ() => ": error while saving: ";
        public static string cVj() => ": stack trace: ";
        public static string cGm() => "Service ";
        public static string ctL() => " is running, restarting it.";
        public static string cQX() => " restarted.";
        public static string cQY() => "Restart of ";
        public static string cGo() => " failed: ";
        public static string ctn() => " is not running, nothing to restart.";
    }
}
