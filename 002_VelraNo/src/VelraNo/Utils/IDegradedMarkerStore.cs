/*
 * Declares a marker store that probes for a marker, passing back its payload through an out
 * parameter, and writes or clears it with bool results.
 */
namespace VelraNo.Utils
{
    public enum DegradedMarkerProbe
    {
        Absent,
        Present,
        Unknown,
        Obstructed,
    }

    public enum DegradedMarkerResolution
    {
        Cleared,
        ResolvedInPlace,
        Unresolved,
        PathObstructed,
    }

    public interface IDegradedMarkerStore
    {
        DegradedMarkerProbe Probe(out string payload);
        bool TryWrite(string payload);
        bool TryClear();
    }
}
