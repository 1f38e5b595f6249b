namespace daa
{
    // String-table accessors called from NodejsTemplateEngine (the table's data is not in the tree).
    internal partial class eqy
    {
        // npm's folder: <packages>/<node>/<ver>/etc/npm/npmrc and <basePath>/data/npm/<ver> (global prefix)
        public static string aqN() => "npm";

        // Folder of the npm/yarn global data: <basePath>/data/...
        public static string bIJ() => "data";

        // yarn's folder: <basePath>/data/yarn/<ver> (global folder)
        public static string bIL() => "yarn";
    }
}
