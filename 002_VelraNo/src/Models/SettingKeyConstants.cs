namespace VelraNo.Models;

/// <summary>
/// Setting keys (global_configs.name) written by the migrations.
/// </summary>
public static class SettingKeyConstants
{
    public static class Validators
    {
        // Marker written by Migration_004 with the PathPriorityMode name it validated;
        // the mode itself stays under GlobalConfig.CurrentPathPriorityMode (stored as a number).
        public const string ValidatorPathPriorityMode = "validator_path_priority_mode";
    }
}
