/*
 * Holds the fields of the add/edit form for an AI gateway model mapping and turns them into combo
 * indexes, display text and validation messages for the view. Scope, protocol and client kind are
 * stored as plain strings, while validation is delegated to AiGatewayMappingFormRules and message
 * text comes from LanguageManager. Model suggestions and token names come from two optional
 * callbacks the owner assigns after construction. Edits to scope, protocol, client kind, source
 * pattern or target model clear PreviewOutcome so that an outdated resolution result is not shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// State of the add/edit mapping editor over the pure
/// <see cref="AiGatewayMappingFormRules"/>.
/// </summary>
public partial class MappingEditorState : ObservableObject
{
    /// <summary>
    /// The mapping being edited, or null when adding one; it decides IsEditing, which locks the
    /// scope and turns off source pattern validation.
    /// </summary>
    private readonly AiModelMapping? _editing;
    private string _scopeType;
    private readonly string? _selectedKeyId;
    private string _clientKind;
    private string _sourceProtocol;
    private string _sourceModelPattern = "";
    /// <summary>
    /// Supplied later through the internal CatalogModels and TokenLookup properties; while null,
    /// Suggestions is empty and token names are missing from ScopeDisplay.
    /// </summary>
    private Func<string?, List<string>>? _catalogModels;
    private Func<string?, TokenInfo?>? _tokenLookup;

    [ObservableProperty]
    private string? _channelId;

    [ObservableProperty]
    private string _targetModel = "";

    [ObservableProperty]
    private int _priority = 100;

    [ObservableProperty]
    private bool _isEnabled = true;

    /// <summary>Back-end roundtrip in flight.</summary>
    [ObservableProperty]
    private bool _isSaving;

    [ObservableProperty]
    private string? _previewOutcome;

    /// <summary>
    /// Backing fields are written directly, so no change notifications are raised here. Only the
    /// client kind is normalized on entry, which keeps it comparable with the normalized values the
    /// ClientKind setter stores.
    /// </summary>
    public MappingEditorState(AiModelMapping? editing, string scopeType,
        string? selectedKeyId, string? clientKind, string sourceProtocol,
        string? channelId, string targetModel = "", int priority = 100, bool enabled = true,
        string sourceModelPattern = "")
    {
        _editing = editing;
        _scopeType = scopeType;
        _selectedKeyId = selectedKeyId;
        _clientKind = AiGatewayClientKinds.Normalize(clientKind);
        _sourceProtocol = sourceProtocol;
        _sourceModelPattern = sourceModelPattern;
        _channelId = channelId;
        _targetModel = targetModel;
        _priority = priority;
        _isEnabled = enabled;
    }

    public AiModelMapping? Editing => _editing;
    public bool IsEditing => _editing != null;
    public string ScopeType => _scopeType;
    public string? SelectedKeyId => _selectedKeyId;
    // Changing the client clears the preview: the same model may
    // resolve to a different mapping for another client kind.
    public string ClientKind
    {
        get => _clientKind;
        set
        {
            // Normalizing before the comparison means two inputs that normalize to the same kind
            // count as no change and keep the preview.
            var normalized = AiGatewayClientKinds.Normalize(value);
            if (normalized == _clientKind) return;
            _clientKind = normalized;
            OnPropertyChanged(nameof(ClientKind));
            PreviewOutcome = null;
        }
    }
    public string SourceProtocol => _sourceProtocol;
    public string SourceModelPattern
    {
        get => _sourceModelPattern;
        set
        {
            _sourceModelPattern = value;
            // The pattern alters resolution: a stale outcome is dropped.
            PreviewOutcome = null;
            OnPropertyChanged(nameof(SourceModelPattern));
            // SourcePatternError is computed from the pattern, so it is re-raised with every
            // assignment.
            OnPropertyChanged(nameof(SourcePatternError));
        }
    }

    public bool IsScopeLocked => IsEditing;
    public bool IsTokenScope => ScopeType == AiGatewayMappingFormRules.ScopeToken;
    public bool IsClientScope => ScopeType == AiGatewayMappingFormRules.ScopeClient;

    /// <summary>
    /// Maps the scope string to a combo index: global 0, client 1, token 2. Any other scope, such
    /// as the platform scope, reads as 0, and setting an unknown index such as 5 selects global.
    /// </summary>
    public int ScopeIndex
    {
        get => ScopeType switch
        {
            AiGatewayMappingFormRules.ScopeClient => 1,
            AiGatewayMappingFormRules.ScopeToken => 2,
            _ => 0
        };
        set
        {
            var newType = value switch
            {
                1 => AiGatewayMappingFormRules.ScopeClient,
                2 => AiGatewayMappingFormRules.ScopeToken,
                _ => AiGatewayMappingFormRules.ScopeGlobal
            };
            if (newType != ScopeType)
            {
                _scopeType = newType;
                // The other scope-derived properties are computed and have no change events of
                // their own, so they are raised here by hand.
                OnPropertyChanged(nameof(ScopeIndex));
                OnPropertyChanged(nameof(ScopeDisplay));
                OnPropertyChanged(nameof(IsTokenScope));
                OnPropertyChanged(nameof(IsClientScope));
                PreviewOutcome = null;
            }
        }
    }

    /// <summary>
    /// The platform scope shares the token text. The token name comes from the lookup callback,
    /// falling back to the raw key id and then to an empty string. An unrecognized scope is shown
    /// as its raw string.
    /// </summary>
    public string ScopeDisplay
    {
        get => ScopeType switch
        {
            AiGatewayMappingFormRules.ScopeGlobal => T(MappingEditorKeys.ScopeGlobal),
            AiGatewayMappingFormRules.ScopeToken or AiGatewayMappingFormRules.ScopePlatform =>
                string.Format(T(MappingEditorKeys.ScopeToken), FindToken(SelectedKeyId)?.Name ?? SelectedKeyId ?? ""),
            AiGatewayMappingFormRules.ScopeClient =>
                string.Format(T(MappingEditorKeys.ScopeClient), ClientKind ?? ""),
            _ => ScopeType
        };
    }

    /// <summary>
    /// Protocol index 1 is Anthropic, 2 is Google, and everything else, including unknown formats,
    /// reads as 0 and is written back as OpenAI.
    /// </summary>
    public int ProtocolIndex
    {
        get => SourceProtocol switch
        {
            AiChannelConstants.ApiFormatAnthropic => 1,
            AiChannelConstants.ApiFormatGoogle => 2,
            _ => 0
        };
        set
        {
            var newProtocol = value switch
            {
                1 => AiChannelConstants.ApiFormatAnthropic,
                2 => AiChannelConstants.ApiFormatGoogle,
                _ => AiGatewayMappingFormRules.ProtocolOpenAI
            };
            if (newProtocol != SourceProtocol)
            {
                _sourceProtocol = newProtocol;
                PreviewOutcome = null;
            }
        }
    }

    /// <summary>
    /// Chooses the hint text according to whether a target channel is pinned.
    /// </summary>
    public string TargetChannelHint =>
        ChannelId == null ? T(MappingEditorKeys.TargetAgnostic) : T(MappingEditorKeys.TargetPinned);

    /// <summary>Why the model pattern does not validate; null when it does.</summary>
    public string? SourcePatternError => IsEditing
        ? null
        : AiGatewayMappingFormRules.ValidateSourcePattern(SourceModelPattern) switch
        {
            AiGatewayMappingFormRules.SourcePatternError.NoLiteralCharacter => T(MappingEditorKeys.SourcePatternError),
            _ => null
        };

    /// <summary>Why the target does not validate; null when it does.</summary>
    public string? TargetModelError =>
        AiGatewayMappingFormRules.ValidateTargetModel(TargetModel, ChannelId) switch
        {
            AiGatewayMappingFormRules.TargetModelError.Empty => T(MappingEditorKeys.TargetEmptyError),
            AiGatewayMappingFormRules.TargetModelError.NotOnPinnedChannel
                or AiGatewayMappingFormRules.TargetModelError.NotInAnyChannel =>
                T(MappingEditorKeys.TargetNotOnChannel),
            _ => null
        };

    /// <summary>
    /// Recomputed on every read by calling the catalog callback with the current channel, then
    /// capped at the first 12 models.
    /// </summary>
    public List<string> Suggestions => (_catalogModels?.Invoke(ChannelId) ?? new List<string>()).Take(12).ToList();
    /// <summary>
    /// Reading Suggestions here calls the catalog callback a second time.
    /// </summary>
    public bool ShowsAgnosticModelsHint => ChannelId == null && Suggestions.Count > 0;

    /// <summary>
    /// These setters raise no change notification, so bound suggestion lists refresh only when
    /// another event, such as a channel change, re-raises Suggestions.
    /// </summary>
    internal Func<string?, List<string>>? CatalogModels { get => _catalogModels; set => _catalogModels = value; }
    internal Func<string?, TokenInfo?>? TokenLookup { get => _tokenLookup; set => _tokenLookup = value; }

    private TokenInfo? FindToken(string? keyId) => TokenLookup?.Invoke(keyId);

    /// <summary>
    /// Translation happens on each getter read, so computed texts follow the current language
    /// whenever they are re-raised.
    /// </summary>
    private static string T(string key) => LanguageManager.GetTranslatedText(key);

    /// <summary>
    /// Generated hook that runs after ChannelId changes. It re-raises each property that depends on
    /// the channel, including target validation, since a pinned channel narrows the allowed models.
    /// </summary>
    partial void OnChannelIdChanged(string? value)
    {
        OnPropertyChanged(nameof(TargetChannelHint));
        OnPropertyChanged(nameof(Suggestions));
        OnPropertyChanged(nameof(ShowsAgnosticModelsHint));
        OnPropertyChanged(nameof(TargetModelError));
    }

    /// <summary>
    /// A new target is revalidated and invalidates any earlier preview.
    /// </summary>
    partial void OnTargetModelChanged(string value)
    {
        OnPropertyChanged(nameof(TargetModelError));
        PreviewOutcome = null;
    }
}
