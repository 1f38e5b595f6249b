namespace VelraNo.Utils
{
    // Log section names (second argument of DebugLog.Log).
    public static partial class ConstantsLibrary
    {
        public const string SECTION_ConfSaveHelper = "ConfSaveHelper";
        public const string SECTION_ConfSaveHelper_Save = "ConfSaveHelper.Save";
        public const string SECTION_ConfSaveHelper_ClearTmpFile = "ConfSaveHelper.ClearTmpFile";
        public const string SECTION_AI_Gateway = "AiGateway";
    }
}
