namespace daa
{
    // String-table accessors called from the services area (the table's data is not in the tree).
    internal partial class eqy
    {
        // MySqlTemplateEngine: Scriban key of MySQLConfigModel.InnodbLogFileSize
        public static string bhw() => "innodb_log_file_size";
    }
}
