/*
 * Plain data carriers for the summary of an issued key, holding its address, permission text and
 * route text, plus one access entry per protocol.
 */
using System.Collections.Generic;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class AiGatewayKeyReceipt
{
    public string DomainAddress { get; set; } = string.Empty;

    public string PermissionSummary { get; set; } = string.Empty;

    public string RouteSummary { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to an empty list, so readers get null only if a caller assigns it.
    /// </summary>
    public IReadOnlyList<AiGatewayKeyReceiptAccess> ProtocolAccess { get; set; } = [];
}

public sealed class AiGatewayKeyReceiptAccess
{
    public string Title { get; set; } = string.Empty;

    public string Endpoint { get; set; } = string.Empty;

    public string Environment { get; set; } = string.Empty;

    public string Example { get; set; } = string.Empty;
}
