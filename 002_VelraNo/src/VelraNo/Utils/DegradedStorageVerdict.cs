namespace VelraNo.Utils
{
    /// <summary>
    /// Decides how a failed settings write is reported: the storage counts
    /// as unwritable only when neither the marker nor the action landed.
    /// </summary>
    public static class DegradedStorageVerdict
    {
        /// <param name="markerLanded">
        /// The marker write succeeded.
        /// </param>
        /// <param name="actionSucceeded">
        /// The storage action actually wrote the value.
        /// </param>
        public static bool IsStorageUnwritable(bool markerLanded, bool actionSucceeded)
        {
            // Either one landing is enough. A failed marker write with a successful action is not
            // reported as unwritable.
            return !markerLanded && !actionSucceeded;
        }
    }
}
