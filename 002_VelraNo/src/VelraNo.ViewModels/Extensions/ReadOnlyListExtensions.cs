using System.Collections.Generic;

namespace VelraNo.Extensions;

internal static class ReadOnlyListExtensions
{
    /// <summary>True when <paramref name="index"/> addresses an element of <paramref name="list"/>.</summary>
    public static bool IsValidIndex<T>(this IReadOnlyList<T> list, int index)
    {
        // Negative and past-the-end indexes both return false, so an empty list rejects every
        // index.
        return index >= 0 && index < list.Count;
    }
}
