namespace VelraNo.Models.Api;

/// <summary>
/// Marks a model that the account API returns as the "data" of an <see cref="VelraNo.ApiClient.Models.ApiResponse{T}"/>.
/// </summary>
public interface IDecodableData
{
}
