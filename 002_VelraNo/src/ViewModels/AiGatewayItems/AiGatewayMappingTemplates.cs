/*
 * Holds a fixed list of five model-mapping presets that a caller can apply as one batch. Each
 * preset carries an id, a translation key for its label, source and target protocol codes, a scope
 * (every preset here uses "global"), and three pattern-to-model entries. Some source patterns end
 * in "*". They are stored as plain strings, and their matching is left to the code that applies
 * them. The array order is the order in which callers enumerate the presets.
 */
using System.Collections.Generic;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// 常见模型映射的一键模板定义。每个模板是一组`(SourceModelPattern -> TargetModel)`的批量创建预设。
/// </summary>
public static class AiGatewayMappingTemplates
{
    /// <summary>
    /// The array is built once by the static initializer and exposed as IReadOnlyList, so callers
    /// cannot add or remove presets through this property. Several presets share the same protocol
    /// pair, so only Id tells them apart. Entries may also collapse onto one target. For example,
    /// the second preset sends all three of its source patterns to a single target model.
    /// </summary>
    public static readonly IReadOnlyList<ModelMappingTemplate> All = new[]
    {
        new ModelMappingTemplate(
            Id: "anthropic-to-openai",
            DisplayNameKey: "aigateway.template.anthropicToOpenAI",
            SourceProtocol: "anthropic_messages",
            TargetProtocol: "openai_chat",
            ScopeType: "global",
            Entries: new[]
            {
                new ModelMappingTemplateEntry("claude-haiku-*", "gpt-5.4-mini"),
                new ModelMappingTemplateEntry("claude-sonnet-*", "gpt-5.4"),
                new ModelMappingTemplateEntry("claude-opus-*", "gpt-5.4")
            }),
        new ModelMappingTemplate(
            Id: "anthropic-to-openai-responses",
            DisplayNameKey: "aigateway.template.anthropicToOpenAIResponses",
            SourceProtocol: "anthropic_messages",
            TargetProtocol: "openai_chat",
            ScopeType: "global",
            Entries: new[]
            {
                new ModelMappingTemplateEntry("claude-haiku-*", "gpt-5.4"),
                new ModelMappingTemplateEntry("claude-sonnet-*", "gpt-5.4"),
                new ModelMappingTemplateEntry("claude-opus-*", "gpt-5.4")
            }),
        new ModelMappingTemplate(
            Id: "openai-to-anthropic",
            DisplayNameKey: "aigateway.template.openAIToAnthropic",
            SourceProtocol: "openai_chat",
            TargetProtocol: "openai_chat",
            ScopeType: "global",
            Entries: new[]
            {
                new ModelMappingTemplateEntry("gpt-5.4-mini", "claude-sonnet-4-6"),
                new ModelMappingTemplateEntry("gpt-5.4", "claude-sonnet-4-6"),
                new ModelMappingTemplateEntry("gpt-5.1", "claude-sonnet-4-6")
            }),
        new ModelMappingTemplate(
            Id: "openai-responses-to-anthropic",
            DisplayNameKey: "aigateway.template.openAIResponsesToAnthropic",
            SourceProtocol: "openai_responses",
            TargetProtocol: "openai_chat",
            ScopeType: "global",
            Entries: new[]
            {
                new ModelMappingTemplateEntry("gpt-5.4-mini", "claude-sonnet-4-6"),
                new ModelMappingTemplateEntry("gpt-5.4", "claude-sonnet-4-6"),
                new ModelMappingTemplateEntry("gpt-5.1", "claude-sonnet-4-6")
            }),
        new ModelMappingTemplate(
            Id: "claudecode-fast-pro-ultra",
            DisplayNameKey: "aigateway.template.claudecodeFastProUltra",
            SourceProtocol: "anthropic_messages",
            TargetProtocol: "openai_chat",
            ScopeType: "global",
            Entries: new[]
            {
                new ModelMappingTemplateEntry("fast", "gpt-5.4-mini"),
                new ModelMappingTemplateEntry("pro", "gpt-5.4"),
                new ModelMappingTemplateEntry("ultra", "gpt-5.4")
            })
    };
}
