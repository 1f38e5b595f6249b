/*
 * Holds one read-only endpoint row: method, path, protocol name and full URL, all fixed at
 * construction.
 */
namespace VelraNo.ViewModels.AiGatewayItems;

public class AiGatewayEndpointRow
{
    public AiGatewayEndpointRow(string method, string path, string protocolName, string fullUrl)
    {
        Method = method;
        Path = path;
        Protocol = protocolName;
        FullUrl = fullUrl;
    }

    public string Method { get; }

    public string Path { get; }

    public string Protocol { get; }

    public string FullUrl { get; }

    /// <summary>
    /// True only for a non-null, non-empty protocol name; a whitespace-only name still counts as
    /// present.
    /// </summary>
    public bool HasProtocol => !string.IsNullOrEmpty(Protocol);
}
