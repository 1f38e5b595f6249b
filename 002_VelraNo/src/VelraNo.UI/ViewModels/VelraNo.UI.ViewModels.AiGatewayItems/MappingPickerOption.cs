/*
 * An immutable pair of an identifier and its display text, compared by value.
 */
namespace VelraNo.ViewModels.AiGatewayItems
{
    public sealed record MappingPickerOption(string Id, string Display);
}
