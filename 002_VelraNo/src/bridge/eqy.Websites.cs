namespace daa
{
    // String-table accessors called from the site files (CorsModel, HostsFileService); the table's data is not in the tree.
    internal partial class eqy
    {
        // CorsModel defaults: Access-Control-* header values of a site whose CORS settings were never edited
        public static string nV() => "*";
        public static string bQw() => "GET, POST, PUT, DELETE, OPTIONS, HEAD";
        public static string bQX() => "Content-Type, Accept, Authorization, X-Requested-With, Origin, Access-Control-Request-Method, Access-Control-Request-Headers";
        public static string bQx() => "Content-Length, Content-Range";
        public static string bQY() => "Content-Type, Authorization";
        public static string bQy() => "GET, POST, PUT, DELETE, OPTIONS";

        // HostsFileService: hosts file location (Linux/macOS; Windows = System32\drivers\etc\hosts)
        public static string ajV() => "/etc/hosts";
        public static string ajv() => "drivers";
        public static string ajW() => "etc";
        public static string ajw() => "hosts";

        // HostsFileService: line separators the new block is split on, and the block markers
        public static string aTI() => "\r\n";
        public static string CRv() => "\r";
        public static string aGS() => "\n";
        public static string Cyc() => "# === BEGIN Custom VelraNo Hosts ===";
        public static string CyD() => "# === END Custom VelraNo Hosts ===";

        // HostsFileService: log tags (member name, file)
        public static string BNj() => "UpdateAsync";
        public static string Cyn() => "VerifyHostsFileAsync";
        public static string Cyd() => "Workspace/VelraNo/src/Services/HostsFileService.cs";

        // Shared message pieces (closing quote, quote + colon, quote + full stop, closing parenthesis)
        public static string aFB() => "'";
        public static string ald() => "': ";
        public static string alK() => "'.";
        public static string aeF() => ")";

        // HostsFileService.UpdateAsync: log lines and messages shown to the user
        public static string CyE() => "Hosts file not found at '";
        public static string Cye() => "Failed to read the hosts file '";
        public static string CyF() => "Hosts file '";
        public static string Cyf() => "' updated";
        public static string CyG() => "The hosts file was written, but its VelraNo entries could not be verified";
        public static string Cyg() => "Hosts file verification failed for '";
        public static string CyH() => "Permission denied writing the hosts file '";
        public static string Cyh() => "Cannot write the hosts file: administrator (root) rights are needed";
        public static string CyI() => "Run VelraNo as Administrator so that it can update the hosts file.";
        public static string Cyi() => @"Or add the site entries to C:\Windows\System32\drivers\etc\hosts by hand.";
        public static string CyJ() => "Run VelraNo as root (sudo) so that it can update /etc/hosts.";
        public static string Cyj() => "Or add the site entries to /etc/hosts by hand (sudo nano /etc/hosts).";
        public static string CyK() => "VelraNo keeps its entries between the '# === BEGIN Custom VelraNo Hosts ===' and '# === END Custom VelraNo Hosts ===' lines.";
        public static string Cyk() => "Run VelraNo with the rights to write the hosts file.";
        public static string CyL() => "I/O error writing the hosts file '";
        public static string Cyl() => "The hosts file is in use by another program; try again later";
        public static string CyM() => "Unexpected error writing the hosts file '";
        public static string Cym() => "Updating the hosts file failed";

        // HostsFileService.VerifyHostsFileAsync: log lines
        public static string CyN() => "Hosts file missing during verification: '";
        public static string CyO() => "VelraNo hosts markers not found after writing";
        public static string Cyo() => "VelraNo hosts markers out of order (start ";
        public static string CyP() => ", end ";
        public static string Cyp() => "VelraNo hosts entry count mismatch (expected ";
        public static string CyQ() => ", found ";
        public static string Cyq() => "VelraNo hosts entry differs at line ";
        public static string CyR() => "  expected: '";
        public static string Cyr() => "  actual:   '";
        public static string CyS() => "Hosts file verification error: ";
    }
}
