/*
 * Defines three immutable result types for database creation, listing and password operations.
 * Each reports success or failure with an optional detail message, built through Ok or Fail.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace VelraNo.Services;

public sealed class DatabaseCreateResult
{
    public bool Success { get; init; }
    public string? Detail { get; init; }

    /// <summary>
    /// One shared instance serves every success; init-only properties stop it being changed after
    /// construction.
    /// </summary>
    public static readonly DatabaseCreateResult Ok = new() { Success = true };
    public static DatabaseCreateResult Fail(string detail) => new() { Success = false, Detail = detail };
}

public sealed class DatabaseListResult
{
    public bool Success { get; init; }
    /// <summary>
    /// Defaults to an empty list, so a failed result still exposes non-null Names.
    /// </summary>
    public IReadOnlyList<string> Names { get; init; } = new List<string>();
    public string? Detail { get; init; }

    public static DatabaseListResult Ok(IReadOnlyList<string> names) =>
        new() { Success = true, Names = names };

    public static DatabaseListResult Fail(string detail) =>
        new() { Success = false, Detail = detail };
}

public sealed class DatabasePasswordResult
{
    public bool Success { get; init; }
    public string? Detail { get; init; }

    public static readonly DatabasePasswordResult Ok = new() { Success = true };
    public static DatabasePasswordResult Fail(string detail) => new() { Success = false, Detail = detail };
}
