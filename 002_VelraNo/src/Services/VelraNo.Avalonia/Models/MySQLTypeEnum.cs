namespace VelraNo.Enums
{
    /// <summary>
    /// Server flavours of the MySQL family, as stored in MySQLConfigModel.DbMySQLServerType.
    /// </summary>
    public static class MySQLTypeEnum
    {
        public const string MySQL = "MySQL";
    }
}
