namespace daa
{
    // String-table accessors called from the Services page (SubNavMenuData); the table's data is not in the tree.
    // Names that VelraNo.Data.Out (ServiceData) also has are the same strings (service keys, categories).
    internal partial class eqy
    {
        // Same as Out: service keys, display names and categories of the seed
        public static string bCZ() => "Common";
        public static string BAG() => "Webserver";
        public static string bFu() => "Tool";
        public static string bce() => "Mail";
        public static string BAc() => "Tunnel";
        public static string BAa() => "Search";
        public static string azy() => "Storage";
        public static string nB() => "php";
        public static string pv() => "PHP";
        public static string tu() => "nodejs";
        public static string bcp() => "Node.js Runtime";
        public static string aXj() => "bun";
        public static string bDh() => "Bun";
        public static string bDI() => "Bun Runtime";
        public static string aXK() => "deno";
        public static string bDJ() => "Deno";
        public static string bDj() => "Deno Runtime";
        public static string tw() => "python";
        public static string bDL() => "Python Runtime";
        public static string tX() => "go";
        public static string bdc() => "Go Runtime";
        public static string tx() => "java";
        public static string bER() => "Java Runtime";
        public static string tW() => "rust";
        public static string Uf() => "Rust";
        public static string bEb() => "Rust Runtime";
        public static string tv() => "ruby";
        public static string bED() => "Ruby Runtime";
        public static string bcc() => "NoSQL Server";
        public static string ayy() => "MySQL Server";
        public static string tY() => "mariadb";
        public static string aZO() => "MariaDB Server";
        public static string tz() => "postgresql";
        public static string azM() => "PostgreSQL Server";
        public static string BAK() => "MongoDB Server";
        public static string aVh() => "ollama";
        public static string ok() => "Ollama";
        public static string bcf() => "Ollama Server";
        public static string aPH() => "aigateway";
        public static string aPG() => "AI Gateway";
        public static string aYm() => "AI Gateway Server";

        // Sub-nav: icon names, language keys of the common group's titles, titles of the language and database groups;
        // Pu/PV/Pv are also the module names of the backup schedule (BridgeBackupScheduleMerge)
        public static string Mm() => "common";
        public static string tP() => "services.menu.common";
        public static string bfd() => "webserver";
        public static string pg() => "services.menu.webserver";
        public static string bfE() => "tool";
        public static string bfe() => "services.menu.tool";
        public static string bfF() => "mail";
        public static string ph() => "services.menu.mail";
        public static string bff() => "tunnel";
        public static string pK() => "services.menu.tunnel";
        public static string bfG() => "search";
        public static string pL() => "services.menu.search";
        public static string bfg() => "storage";
        public static string pM() => "services.menu.storage";
        public static string pw() => "Node.js";
        public static string UD() => "Python";
        public static string Ud() => "Go";
        public static string bfH() => "Java";
        public static string UF() => "Ruby";
        public static string bfh() => "nosql";
        public static string qx() => "NoSQL";
        public static string Pu() => "MySQL";
        public static string PV() => "MariaDB";
        public static string Pv() => "PostgreSQL";
        public static string RA() => "MongoDB";
    }
}
