namespace VelraNo.ViewModels;

// Language keys (Assets/Strings/<lang>.json) of the messages and dialogs of PostgreSQLConfigViewModel.
public static partial class LocaleKeys
{
    public const string VelraNo_Msg_Name_Prefix = "VelraNo_Msg_Name_Prefix";
    public const string VelraNo_Skeleton_Has_Been_Stopped = "VelraNo_Skeleton_Has_Been_Stopped";
    public const string VelraNo_Msg_Service_Stop_Failed = "VelraNo_Msg_Service_Stop_Failed";
    public const string VelraNo_Msg_Service_Process_May_Running = "VelraNo_Msg_Service_Process_May_Running";
    public const string VelraNo_Skeleton_Postgres_Change_Password_Title = "VelraNo_Skeleton_Postgres_Change_Password_Title";
    public const string VelraNo_Skeleton_Requires_Started_First = "VelraNo_Skeleton_Requires_Started_First";
    public const string VelraNo_Skeleton_Postgres_Change_Password_Confirmation = "VelraNo_Skeleton_Postgres_Change_Password_Confirmation";
    public const string VelraNo_Msg_Database_Try_To_Connect_And_Change_Password = "VelraNo_Msg_Database_Try_To_Connect_And_Change_Password";
    public const string VelraNo_Skeleton_Postgres_Change_Password_Success = "VelraNo_Skeleton_Postgres_Change_Password_Success";
    public const string VelraNo_Skeleton_Postgres_Change_Password_Failed = "VelraNo_Skeleton_Postgres_Change_Password_Failed";
}
