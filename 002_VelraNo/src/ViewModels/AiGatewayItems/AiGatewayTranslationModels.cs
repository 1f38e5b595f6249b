using System.Collections.Generic;

namespace VelraNo.ViewModels.AiGatewayItems
{
    /// <summary>One model-name rewrite step.</summary>
    /// <param name="Pattern">Model name pattern to match.</param>
    /// <param name="Target">Model to forward to after the rewrite.</param>
    public sealed record ModelMappingTemplateEntry(string Pattern, string Target);

    /// <summary>
    /// One model name mapping template: the protocol pair plus its mapping rules.
    /// </summary>
    /// <param name="Id">Identifier of the template.</param>
    /// <param name="DisplayNameKey">Localization key for the template's label.</param>
    /// <param name="SourceProtocol">Protocol group that accepts the model name.</param>
    /// <param name="TargetProtocol">Protocol group the channel speaks.</param>
    /// <param name="ScopeType">Scope the mappings are made in.</param>
    /// <param name="Entries">Mapping rules.</param>
    /// <param name="DefaultClientKind">Default client kind for the channel.</param>
    public sealed record ModelMappingTemplate(
        string Id,
        string DisplayNameKey,
        string SourceProtocol,
        string TargetProtocol,
        string ScopeType,
        IReadOnlyList<ModelMappingTemplateEntry> Entries,
        string DefaultClientKind = "")
    {
        /// <summary>
        /// Second name for Entries that returns the same list instance, so both names always see
        /// identical rules.
        /// </summary>
        public IReadOnlyList<ModelMappingTemplateEntry> Mappings => Entries;
    }
}
