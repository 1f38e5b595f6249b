namespace VelraNo.Helpers
{
    /// <summary>The setting that lets the app report operation data (on by default).</summary>
    public static class ReportingSystem
    {
        public const string AutoReportOperationDataKey = "auto_report_operation_data";
        public const string ReportOperationDataDefaultValue = "1";
    }
}
