namespace daa
{
    // String-table accessors called from the site files (CorsModel); the table's data is not in the tree.
    internal partial class eqy
    {
        // CorsModel defaults: Access-Control-* header values of a site whose CORS settings were never edited
        public static string nV() => "*";
        public static string bQw() => "GET, POST, PUT, DELETE, OPTIONS, HEAD";
        public static string bQX() => "Content-Type, Accept, Authorization, X-Requested-With, Origin, Access-Control-Request-Method, Access-Control-Request-Headers";
        public static string bQx() => "Content-Length, Content-Range";
        public static string bQY() => "Content-Type, Authorization";
        public static string bQy() => "GET, POST, PUT, DELETE, OPTIONS";
    }
}
