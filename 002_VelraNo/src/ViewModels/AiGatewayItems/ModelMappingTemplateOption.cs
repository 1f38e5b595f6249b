/*
 * Two small display wrappers for the template picker. One pairs a template with its id and a label
 * translated from its key. The other holds one flattened preview row and joins its protocol,
 * pattern and model fields into a single arrow line.
 */
using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class ModelMappingTemplateOption
{
    public ModelMappingTemplateOption(ModelMappingTemplate template)
    {
        Template = template;
    }

    public ModelMappingTemplate Template { get; }

    public string Id => Template.Id;

    /// <summary>
    /// The label is translated on each read and not cached, so it follows the language that is
    /// current when the binding reads it.
    /// </summary>
    public string DisplayName => LanguageManager.GetTranslatedText(Template.DisplayNameKey);
}

/// <summary>
/// The fields are fixed at construction and raise no change notifications, so a changed preview
/// needs new rows rather than edits to existing ones.
/// </summary>
public sealed class TemplatePreviewRow
{
    public TemplatePreviewRow(string name, string sourceProtocol, string sourcePattern, string targetProtocol, string targetModel)
    {
        Name = name;
        SourceProtocol = sourceProtocol;
        SourcePattern = sourcePattern;
        TargetProtocol = targetProtocol;
        TargetModel = targetModel;
    }

    public string Name { get; }

    public string SourceProtocol { get; }

    public string SourcePattern { get; }

    public string TargetProtocol { get; }

    public string TargetModel { get; }

    /// <summary>用于 Preview 显示的主行："source_protocol  source_pattern  →  target_protocol  target_model"</summary>
    public string DisplayLine => $"{SourceProtocol}  {SourcePattern}  →  {TargetProtocol}  {TargetModel}";
}
