using System;

namespace VelraNo.Helpers
{
    public static partial class SystemHelper
    {
        /// <summary>
        /// Address shown for the local user until an account signs in: user name at machine name.
        /// </summary>
        public static string GetTemporaryEmail()
        {
            return $"{Environment.UserName}@{Environment.MachineName}".ToLowerInvariant();
        }
    }
}
