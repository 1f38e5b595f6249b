/*
 * Defines the input shapes for creating and updating a website, and the result a save returns.
 * CreateWebsiteRequest gives its non-nullable members defaults, while UpdateWebsiteRequest mirrors
 * the same settings with nullable types; both can nest a WebsiteCorsRequest. WebsiteSaveResult
 * pairs a WebsiteSaveStatus with an optional detail message, built through the shared Ok value or
 * the Of factories.
 */
using System.Collections.Generic;
using VelraNo.Models;

namespace VelraNo.Services;

/// <summary>
/// Holds the CORS settings used by both create and update requests; every property is nullable, so
/// a request may carry any subset of them.
/// </summary>
public sealed class WebsiteCorsRequest
{
    public bool? Enabled { get; init; }

    public string? AllowOrigin { get; init; }

    public string? AllowMethods { get; init; }

    public string? AllowHeaders { get; init; }

    public bool? AllowCredentials { get; init; }

    public int? MaxAge { get; init; }

    public string? ExposedHeaders { get; init; }

    public string? RequestHeaders { get; init; }

    public string? RequestMethods { get; init; }
}

/// <summary>
/// Name, RootPath and Server start as empty strings and Domains as an empty list, so an omitted
/// value is never null; Ssl starts false and SslMode takes its enum default.
/// </summary>
public sealed class CreateWebsiteRequest
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<string> Domains { get; init; } = new List<string>();

    public WebsiteType Type { get; init; }

    public string RootPath { get; init; } = string.Empty;

    public string Server { get; init; } = string.Empty;

    public string? PhpVersion { get; init; }

    public string? Rewrite { get; init; }

    public string? ProxyHost { get; init; }

    public int? ProxyPort { get; init; }

    public string? RedirectUrl { get; init; }

    public int? RedirectCode { get; init; }

    public HostProtocolType? Scheme { get; init; }

    public bool Ssl { get; init; }

    public SSLMode SslMode { get; init; }

    public string? SslEmail { get; init; }

    public string? SslCertId { get; init; }

    public string? SslCertPath { get; init; }

    public string? SslKeyPath { get; init; }

    public int? HttpPort { get; init; }

    public int? HttpsPort { get; init; }

    public WebsiteCorsRequest? Cors { get; init; }

    public bool? FullyCustomMode { get; init; }

    public string? FullyCustomCode { get; init; }

    /// <summary>
    /// Defaults to true, so a new site is enabled unless the request sets false.
    /// </summary>
    public bool Enabled { get; init; } = true;

    public bool Starred { get; init; }
}

/// <summary>
/// Only Name is non-nullable; every other setting can be null, so one request can carry just the
/// fields it supplies.
/// </summary>
public sealed class UpdateWebsiteRequest
{
    public string Name { get; init; } = string.Empty;

    public IReadOnlyList<string>? Domains { get; init; }

    public WebsiteType? Type { get; init; }

    public string? RootPath { get; init; }

    public string? Server { get; init; }

    public string? PhpVersion { get; init; }

    public string? Rewrite { get; init; }

    public string? ProxyHost { get; init; }

    public int? ProxyPort { get; init; }

    public string? RedirectUrl { get; init; }

    public int? RedirectCode { get; init; }

    public HostProtocolType? Scheme { get; init; }

    public bool? Ssl { get; init; }

    public SSLMode? SslMode { get; init; }

    public string? SslEmail { get; init; }

    public string? SslCertId { get; init; }

    public string? SslCertPath { get; init; }

    public string? SslKeyPath { get; init; }

    public int? HttpPort { get; init; }

    public int? HttpsPort { get; init; }

    public WebsiteCorsRequest? Cors { get; init; }

    public bool? FullyCustomMode { get; init; }

    public string? FullyCustomCode { get; init; }

    public bool? Enabled { get; init; }

    public bool? Starred { get; init; }
}

public sealed class WebsiteSaveResult
{
    /// <summary>
    /// A single shared instance; its properties are init-only, so callers cannot change it after it
    /// is built.
    /// </summary>
    public static readonly WebsiteSaveResult Ok = new()
    {
        Status = WebsiteSaveStatus.Ok,
    };

    public WebsiteSaveStatus Status { get; init; }

    public string? Detail { get; init; }

    /// <summary>
    /// Leaves Detail null; the two-argument overload attaches a message.
    /// </summary>
    public static WebsiteSaveResult Of(WebsiteSaveStatus status) => new() { Status = status };

    public static WebsiteSaveResult Of(WebsiteSaveStatus status, string? detail) =>
        new() { Status = status, Detail = detail };
}
