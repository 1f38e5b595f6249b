using System;
using VelraNo.Utils;

namespace VelraNo.Helpers
{
    public partial class DatabaseHelper
    {
        /// <summary>
        /// Insert or update a setting, reporting instead of throwing when the database can't be written.
        /// </summary>
        /// <returns>true when the setting was stored</returns>
        public static bool TryUpsertSetting(string name, string value)
        {
            try
            {
                return UpsertSetting(name, value) != null;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Setting {name} could not be stored: {ex.Message}", "TryUpsertSetting");
                return false;
            }
        }
    }
}
