/*
 * A view model for a sheet that lists, creates, edits, previews, toggles and deletes AI gateway
 * model mappings, either for one API key (token mode) or for one channel (channel mode). LoadAsync
 * fetches keys and channels once, builds the picker collections from them, then fetches mappings
 * and filters them into Rows. The editor is a MappingEditorState held in Editor; save and preview
 * validate it first, then call the admin client or an injected delegate, and a save reloads the
 * mappings and closes the editor. Every failure is turned into a localized ErrorMessage rather
 * than being thrown to the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayModelMappingSheetViewModel : ViewModelBase
{
    /// <summary>
    /// Token mode lists mappings for one key; Channel mode lists mappings that belong to one
    /// channel. The mode is fixed by the constructor that is used.
    /// </summary>
    public enum ListMode { Token, Channel }

    private readonly ListMode _mode;
    private readonly string? _currentTokenId;
    private readonly AiChannel? _currentChannel;
    private readonly DialogService _dialogService = new();

    public AiGatewayModelMappingSheetViewModel(string keyId)
    {
        _mode = ListMode.Token;
        _currentTokenId = keyId;
    }

    public AiGatewayModelMappingSheetViewModel(AiChannel channel)
    {
        _mode = ListMode.Channel;
        _currentChannel = channel;
    }

    /// <summary>
    /// Builds a channel holding only the id and name. In channel mode rows are matched by id, and
    /// the title uses the name.
    /// </summary>
    public AiGatewayModelMappingSheetViewModel(string channelId, string channelName)
        : this(new AiChannel { Id = channelId, Name = channelName }) { }

    public bool IsTokenMode => _mode == ListMode.Token;
    public bool IsChannelMode => _mode == ListMode.Channel;
    /// <summary>
    /// In token mode the title shows the key's name, then the raw id if the key is not loaded, then
    /// "—". Channel mode relies on _currentChannel, which every channel constructor sets.
    /// </summary>
    public string Title => _mode == ListMode.Token
        ? string.Format(T("AiGatewayModelMappingSheet.TitleWithToken"),
            TokenDisplay(_currentTokenId) ?? _currentTokenId ?? "—")
        : string.Format(T("AiGatewayModelMappingSheet.Title"),
            AiGatewayProvider.LocalizeChannelName(_currentChannel!.Name, LanguageManager.CurrentLanguageCode));

    [ObservableProperty] private bool _isLoading = true;
    [ObservableProperty] private string? _errorMessage;
    public ObservableCollection<AiMappingRowViewModel> Rows { get; } = new();
    public bool HasRows => Rows.Count > 0;

    public ObservableCollection<AiChannel> AvailableChannels { get; } = new();
    public ObservableCollection<TokenInfo> UsableKeys { get; } = new();
    public ObservableCollection<MappingPickerOption> ChannelOptions { get; } = new();
    public ObservableCollection<MappingPickerOption> KeyOptions { get; } = new();
    /// <summary>
    /// Built once per instance, because the client kinds do not depend on the loaded data.
    /// </summary>
    public ObservableCollection<MappingPickerOption> ClientKindOptions { get; } = BuildClientKindOptions();

    private static ObservableCollection<MappingPickerOption> BuildClientKindOptions()
    {
        // The leading empty value with label "—" lets the picker express "no client kind".
        var options = new ObservableCollection<MappingPickerOption>
        {
            new(string.Empty, "—"),
        };
        foreach (var (value, label) in AiGatewayClientKinds.All)
        {
            options.Add(new MappingPickerOption(value, label));
        }
        return options;
    }

    /// <summary>
    /// Raw server data. Rows, pickers and lookups are all derived from these lists.
    /// </summary>
    private List<AiModelMapping> _allMappings = new();
    private List<AiChannel> _allChannels = new();
    private List<TokenInfo> _allKeys = new();

    /// <summary>
    /// Ids of rows whose enable toggle is still in flight. An id is added at the start of
    /// ToggleEnabledAsync and removed in its finally block.
    /// </summary>
    private HashSet<string> activeRowIds = new(StringComparer.Ordinal);

    public bool IsToggleBusyFor(AiMappingRowViewModel row)
        => activeRowIds.Contains(row.Id);

    /// <summary>
    /// Fetch delegates default to the admin client. The nullable write, preview and confirm
    /// delegates fall back to the admin client or a dialog when null.
    /// </summary>
    private Func<Task<List<AiModelMapping>>> _fetchMappings = AiGatewayAdminClient.GetModelMappingsAsync;
    private Func<Task<List<AiChannel>>> _fetchChannels = AiGatewayAdminClient.GetChannelsAsync;
    private Func<Task<List<TokenInfo>>> _fetchKeys = AiGatewayAdminClient.GetKeysAsync;
    private Func<CreateModelMappingRequest, Task<AiModelMapping>>? _createMapping;
    private Func<string, UpdateModelMappingRequest, Task<AiModelMapping>>? _updateMapping;
    private Func<string, Task>? _deleteMapping;
    private Func<ModelMappingPreviewRequest, Task<AiModelMappingPreviewResponse>>? _previewMapping;
    private Func<Task<bool>>? _confirmManagedRow;
    private Func<string, Task<bool>>? _confirmDelete;

    internal Func<Task<List<AiModelMapping>>> FetchMappings { get => _fetchMappings; set => _fetchMappings = value; }
    internal Func<Task<List<AiChannel>>> FetchChannels { get => _fetchChannels; set => _fetchChannels = value; }
    internal Func<Task<List<TokenInfo>>> FetchKeys { get => _fetchKeys; set => _fetchKeys = value; }
    internal Func<CreateModelMappingRequest, Task<AiModelMapping>>? CreateMapping { get => _createMapping; set => _createMapping = value; }
    internal Func<string, UpdateModelMappingRequest, Task<AiModelMapping>>? UpdateMapping { get => _updateMapping; set => _updateMapping = value; }
    internal Func<string, Task>? DeleteMapping { get => _deleteMapping; set => _deleteMapping = value; }
    internal Func<ModelMappingPreviewRequest, Task<AiModelMappingPreviewResponse>>? PreviewMapping { get => _previewMapping; set => _previewMapping = value; }
    internal Func<Task<bool>>? ConfirmManagedRow { get => _confirmManagedRow; set => _confirmManagedRow = value; }
    internal Func<string, Task<bool>>? ConfirmDelete { get => _confirmDelete; set => _confirmDelete = value; }

    // Editor
    [ObservableProperty] private MappingEditorState? _editor;

    /// <summary>
    /// Gives the editor the channel-to-model catalog and a key lookup that read this view model's
    /// current data, so the editor does not hold its own copies.
    /// </summary>
    private MappingEditorState BeginEditing(MappingEditorState state)
    {
        state.CatalogModels = AllowedModelsForChannel;
        state.TokenLookup = FindUsableKey;
        return state;
    }

    /// <summary>
    /// Only searches UsableKeys, so a revoked or invalid key is not found even if it exists in
    /// _allKeys.
    /// </summary>
    private TokenInfo? FindUsableKey(string id) =>
        UsableKeys.FirstOrDefault(k => string.Equals(k.Id, id, StringComparison.Ordinal));

    [RelayCommand]
    private void StartCreate()
    {
        // A new mapping in token mode is token-scoped to the current key. In channel mode it is
        // global scope with the current channel preselected. Both start with priority 100,
        // enabled, and empty source and target.
        if (_mode == ListMode.Token)
        {
            Editor = BeginEditing(new MappingEditorState(
                null,
                AiGatewayMappingFormRules.ScopeToken,
                _currentTokenId,
                null,
                AiGatewayProvider.OpenAIChat,
                null,
                string.Empty,
                100,
                true,
                string.Empty));
        }
        else
        {
            Editor = BeginEditing(new MappingEditorState(
                null,
                AiGatewayMappingFormRules.ScopeGlobal,
                null,
                null,
                AiGatewayProvider.OpenAIChat,
                _currentChannel!.Id,
                string.Empty,
                100,
                true,
                string.Empty));
        }
    }

    /// <summary>
    /// Copies the stored mapping into a fresh editor state, so cancelling discards edits without
    /// touching the row.
    /// </summary>
    private void OpenEditor(AiModelMapping mapping)
    {
        Editor = BeginEditing(new MappingEditorState(
            mapping,
            mapping.ScopeType,
            mapping.TokenId,
            mapping.ClientKind,
            mapping.SourceProtocol,
            mapping.ChannelId,
            mapping.TargetModel,
            mapping.Priority,
            mapping.Enabled,
            mapping.SourceModelPattern));
    }

    [RelayCommand]
    private void CancelEditor() => Editor = null;

    public async Task LoadAsync()
    {
        IsLoading = true;
        ErrorMessage = null;
        try
        {
            // Keys and channels are fetched only while their cached list is empty, so a later
            // LoadAsync refetches only mappings. An empty server result is fetched again next
            // time.
            if (_allKeys.Count == 0)
            {
                _allKeys = await _fetchKeys();
            }

            if (_allChannels.Count == 0)
            {
                _allChannels = await _fetchChannels();
            }

            // Picker collections must be rebuilt before the rows, because the rows' display
            // helpers read _allChannels and _allKeys.
            RebuildChannelOptions();
            OnPropertyChanged(nameof(AvailableChannels));
            // ReloadMappingsAsync handles its own errors, so the catch below only sees key or
            // channel fetch failures.
            await ReloadMappingsAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = AdminErrorText(ex);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task ReloadMappingsAsync()
    {
        try
        {
            // If the fetch throws, _allMappings keeps its previous contents and the rows are
            // rebuilt from that stale list.
            _allMappings = await _fetchMappings();
            ErrorMessage = null;
        }
        catch (Exception ex)
        {
            ErrorMessage = AdminErrorText(ex);
        }

        RebuildRows();
    }

    /// <summary>
    /// The editor closes even if the reload failed, because ReloadMappingsAsync does not rethrow.
    /// </summary>
    private async Task ReloadAndCloseEditorAsync()
    {
        await ReloadMappingsAsync();
        Editor = null;
    }

    private void RebuildRows()
    {
        // Each rebuild creates a new row view model for every match, which discards any unsaved
        // row state.
        Rows.Clear();
        foreach (var m in _allMappings)
        {
            // Token mode keeps mappings for this key, plus global mappings with no token. For key
            // "k1", a mapping with TokenId "k1" is kept, a global mapping with null TokenId is
            // kept, and a client-scoped mapping with null TokenId is dropped.
            var includes = _mode == ListMode.Token
                ? string.Equals(m.TokenId, _currentTokenId, StringComparison.Ordinal) ||
                  (m.ScopeType == AiGatewayMappingFormRules.ScopeGlobal && m.TokenId == null)
                : AiGatewayMappingFormRules.BelongsToChannel(m, _currentChannel!.Id);

            if (includes) Rows.Add(new AiMappingRowViewModel(m, this));
        }
        // HasRows is computed, so it has to be raised by hand after Rows changes.
        OnPropertyChanged(nameof(HasRows));
    }

    private void RebuildChannelOptions()
    {
        AvailableChannels.Clear();
        // Channels whose id starts with "legacy-" are hidden from the picker. They stay in
        // _allChannels, so ChannelDisplay can still name them.
        foreach (var channel in _allChannels
                     .Where(channel => !channel.Id.StartsWith("legacy-", StringComparison.Ordinal))
                     .OrderBy(channel => channel.Name, StringComparer.CurrentCulture))
        {
            AvailableChannels.Add(channel);
        }

        UsableKeys.Clear();
        // Only keys that are valid and not revoked are offered, sorted by name in the current
        // culture.
        foreach (var key in _allKeys
                     .Where(key => key.IsValid && key.RevokedAt == null)
                     .OrderBy(key => key.Name, StringComparer.CurrentCulture))
        {
            UsableKeys.Add(key);
        }

        var language = LanguageManager.CurrentLanguageCode;
        ChannelOptions.Clear();
        // Options mirror AvailableChannels and UsableKeys in the same order. Channel labels are
        // localized with the language active at rebuild time.
        foreach (var channel in AvailableChannels)
        {
            ChannelOptions.Add(new MappingPickerOption(
                channel.Id,
                AiGatewayProvider.LocalizeChannelName(channel.Name, language)));
        }

        KeyOptions.Clear();
        foreach (var key in UsableKeys)
        {
            KeyOptions.Add(new MappingPickerOption(key.Id, key.Name));
        }
    }

    [RelayCommand]
    private Task SaveEditorAsync()
    {
        var state = Editor;
        if (state == null) return Task.CompletedTask;

        var validationError = EditorValidationError(state);
        if (validationError != null)
        {
            ErrorMessage = validationError;
            return Task.CompletedTask;
        }

        state.IsSaving = true;
        ErrorMessage = null;
        return SaveAsync(state);
    }

    [RelayCommand]
    private Task PreviewEditorAsync()
    {
        var state = Editor;
        if (state == null) return Task.CompletedTask;

        var validationError = EditorValidationError(state);
        if (validationError != null)
        {
            ErrorMessage = validationError;
            return Task.CompletedTask;
        }

        state.IsSaving = true;
        ErrorMessage = null;
        return PreviewAsync(state);
    }

    private async Task PreviewAsync(MappingEditorState state)
    {
        try
        {
            var lease = AiGatewayWriteGate.CaptureLease();
            // An existing mapping takes its attribution from the stored mapping. A new one uses
            // the form: token scopes send the selected key, client scopes send the client kind,
            // and token-client sends both.
            var attribution = state.Editing != null
                ? AiGatewayMappingFormRules.GetPreviewAttribution(state.Editing)
                : new AiGatewayMappingFormRules.PreviewAttribution(
                    state.ScopeType is AiGatewayMappingFormRules.ScopeToken or AiGatewayMappingFormRules.ScopeTokenClient ? state.SelectedKeyId : null,
                    state.ScopeType is AiGatewayMappingFormRules.ScopeClient or AiGatewayMappingFormRules.ScopeTokenClient ? state.ClientKind : null);
            var previewRequest = new ModelMappingPreviewRequest
            {
                TokenId = attribution.TokenId,
                ClientKind = attribution.ClientKind,
                SourceProtocol = state.SourceProtocol,
                SourceModel = SanitizeInput(state.SourceModelPattern)
            };
            // The injected delegate is called without the captured lease.
            var response = _previewMapping == null
                ? await AiGatewayAdminClient.PreviewModelMappingAsync(previewRequest, lease)
                : await _previewMapping(previewRequest);
            // Prints "pattern → model", using the resolved target when the server gives one and
            // otherwise the configured target. If no rule matched, a localized message is shown
            // instead.
            state.PreviewOutcome = response.Mapping is { } preview
                ? $"{preview.SourceModelPattern} → {preview.ResolvedTargetModel ?? preview.TargetModel}"
                : T("ai_gateway.model_mapping.no_rule");
        }
        catch (Exception ex)
        {
            ErrorMessage = AdminErrorText(ex);
        }
        finally
        {
            state.IsSaving = false;
        }
    }

    private async Task SaveAsync(MappingEditorState state)
    {
        try
        {
            // Runs before the lease is captured, so the lease reflects the state after the check.
            await AiGatewayWriteGate.EnsureRuntimeFactAsync();
            var lease = AiGatewayWriteGate.CaptureLease();
            if (state.Editing is { } editing)
            {
                // An update sends only the target, priority, enabled flag and channel. Scope, key,
                // client kind, source protocol and pattern are left as stored, which matches
                // skipping the match-all check when editing.
                var up = new UpdateModelMappingRequest();
                up.SetTargetModel(state.TargetModel.Trim());
                up.SetPriority(state.Priority);
                up.SetEnabled(state.IsEnabled);
                // A chosen channel is sent as is. If the form has none but the stored mapping had
                // one, null is sent explicitly to clear it. Otherwise the channel field is left
                // unset.
                if (state.ChannelId is { } ch)
                {
                    up.SetChannelId(ch);
                }
                else if (editing.ChannelId != null)
                {
                    up.SetChannelId(null);
                }
                await UpdateMappingAsync(editing.Id, up);
            }
            else
            {
                var req = new CreateModelMappingRequest
                {
                    Enabled = state.IsEnabled,
                    Priority = state.Priority,
                    ScopeType = state.ScopeType,
                    TokenId = state.ScopeType is AiGatewayMappingFormRules.ScopeToken or AiGatewayMappingFormRules.ScopeTokenClient ? state.SelectedKeyId : null,
                    ClientKind = state.ScopeType is AiGatewayMappingFormRules.ScopeClient or AiGatewayMappingFormRules.ScopeTokenClient ? state.ClientKind : null,
                    SourceProtocol = state.SourceProtocol,
                    SourceModelPattern = state.SourceModelPattern.Trim(),
                    TargetProtocol = AiGatewayProvider.OpenAIChat,
                    TargetModel = state.TargetModel.Trim(),
                    ChannelId = state.ChannelId
                };
                if (_createMapping == null)
                {
                    await AiGatewayAdminClient.CreateModelMappingAsync(req, lease);
                }
                else
                {
                    await _createMapping(req);
                }
            }
            // Runs only after a successful write, so a failed save leaves the editor open with its
            // input.
            await ReloadAndCloseEditorAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = AdminErrorText(ex);
        }
        finally
        {
            state.IsSaving = false;
        }
    }

    private async Task UpdateMappingAsync(string id, UpdateModelMappingRequest request)
    {
        // The lease is captured at call time. An injected _updateMapping does not receive it.
        var lease = AiGatewayWriteGate.CaptureLease();
        if (_updateMapping == null)
        {
            await AiGatewayAdminClient.UpdateModelMappingAsync(id, request, lease);
        }
        else
        {
            await _updateMapping(id, request);
        }
    }

    /// <summary>
    /// Returns the localized channel name when the id is known and the raw id otherwise. Null stays
    /// null, so the view can hide the field.
    /// </summary>
    public string? ChannelDisplay(string? channelId)
    {
        if (channelId is null) return null;
        var ch = _allChannels.FirstOrDefault(c => string.Equals(c.Id, channelId, StringComparison.Ordinal));
        return ch is not null
            ? AiGatewayProvider.LocalizeChannelName(ch.Name, LanguageManager.CurrentLanguageCode)
            : channelId;
    }

    /// <summary>
    /// Token and token-client scopes are both labelled by key name. An unknown scope type is shown
    /// as its raw string.
    /// </summary>
    public string ScopeLabel(AiModelMapping mapping) => mapping.ScopeType switch
    {
        AiGatewayMappingFormRules.ScopeGlobal => T("AiGatewayProvidersSheet.Applies.All"),
        AiGatewayMappingFormRules.ScopeToken or AiGatewayMappingFormRules.ScopeTokenClient =>
            string.Format(T("AiGatewayMappings.For"), TokenDisplay(mapping.TokenId) ?? mapping.TokenId ?? "—"),
        AiGatewayMappingFormRules.ScopeClient => string.Format(T("AiGatewayMappings.On"), mapping.ClientKind ?? "—"),
        _ => mapping.ScopeType
    };

    /// <summary>
    /// Searches all loaded keys, revoked ones included, so existing rows still show a name.
    /// </summary>
    private string? TokenDisplay(string? id)
    {
        if (id == null) return null;
        return _allKeys.FirstOrDefault(k => string.Equals(k.Id, id, StringComparison.Ordinal))?.Name;
    }

    /// <summary>
    /// Returns the first failing check in a fixed order: empty source, match-all source (new
    /// mappings only), empty target, target-model rules, and finally the scope combination. Returns
    /// null when all pass.
    /// </summary>
    public string? EditorValidationError(MappingEditorState state)
    {
        if (string.IsNullOrWhiteSpace(state.SourceModelPattern))
        {
            return T("ai_gateway.model_mapping.source_validation.mimalloc") + " " + T("models.validation.empty");
        }

        if (!state.IsEditing)
        {
            var patternError = AiGatewayMappingFormRules.ValidateSourcePattern(state.SourceModelPattern);
            if (patternError == AiGatewayMappingFormRules.SourcePatternError.MatchesAll)
            {
                return T("ai_gateway.model_mapping.source_validation.standard");
            }
        }

        if (string.IsNullOrWhiteSpace(state.TargetModel))
        {
            return T("ai_gateway.model_mapping.target_validation.mimalloc") + " " + T("models.validation.empty");
        }

        switch (AiGatewayMappingFormRules.ValidateTargetModel(state.TargetModel, state.ChannelId))
        {
            case AiGatewayMappingFormRules.TargetModelError.InternalAlias:
                return T("ai_gateway.model_mapping.target_validation.standard");
            case AiGatewayMappingFormRules.TargetModelError.TooBroadForChannel:
            case AiGatewayMappingFormRules.TargetModelError.NotInChannel:
                return T("ai_gateway.model_mapping.target_validation.coverage");
        }

        // Scope fields outside the chosen scope are treated as null, so stale picker values from
        // another scope do not fail the combination check.
        var editKey = state.ScopeType is AiGatewayMappingFormRules.ScopeToken or AiGatewayMappingFormRules.ScopeTokenClient
            ? state.SelectedKeyId
            : null;
        var editClient = state.ScopeType is AiGatewayMappingFormRules.ScopeClient or AiGatewayMappingFormRules.ScopeTokenClient
            ? state.ClientKind
            : null;
        if (!AiGatewayMappingFormRules.ValidScopeCombo(state.ScopeType, editKey, editClient))
        {
            return T("ai_gateway.mapping_validation.scope");
        }

        return null;
    }

    internal async Task EditAsync(AiMappingRowViewModel row)
    {
        // Managed rows need the user's confirmation before the editor opens.
        if (!await EnsureManagedRowReadyAsync(row))
        {
            return;
        }

        OpenEditor(row.Model);
    }

    internal async Task ToggleEnabledAsync(AiMappingRowViewModel row)
    {
        // The row's IsEnabled is already the new value from the binding. On failure it is reset
        // from the last loaded mapping.
        activeRowIds.Add(row.Id);
        try
        {
            var req = new UpdateModelMappingRequest();
            req.SetEnabled(row.IsEnabled);
            await UpdateMappingAsync(row.Id, req);
            await ReloadMappingsAsync();
        }
        catch (Exception ex)
        {
            // Uses _allMappings as it was before this toggle. If the mapping is not found, the row
            // keeps the value the user set.
            var m = _allMappings.FirstOrDefault(am => am.Id == row.Id);
            if (m != null) row.IsEnabled = m.Enabled;
            ErrorMessage = AdminErrorText(ex);
        }
        finally
        {
            activeRowIds.Remove(row.Id);
        }
    }

    internal async Task DeleteAsync(AiMappingRowViewModel row)
    {
        if (!await EnsureManagedRowReadyAsync(row))
        {
            return;
        }

        // The injected confirmation gets the source pattern. Otherwise a dialog is shown, and a
        // dismissed (null) result counts as no.
        if (_confirmDelete != null)
        {
            if (!await _confirmDelete(row.SourceModelPattern))
            {
                return;
            }
        }
        else
        {
            var result = await _dialogService.ShowConfirmation(
                T("models.destructive.title"),
                string.Format(T("ai_gateway.model_mapping.model_routing.message"), row.SourceModelPattern),
                T("models.destructive.title"),
                true);

            if (result != true)
            {
                return;
            }
        }

        try
        {
            // The default delete call is made without a lease.
            if (_deleteMapping != null)
            {
                await _deleteMapping(row.Id);
            }
            else
            {
                await AiGatewayAdminClient.DeleteModelMappingAsync(row.Id);
            }
            await ReloadMappingsAsync();
        }
        catch (Exception ex)
        {
            ErrorMessage = AdminErrorText(ex);
        }
    }

    private async Task<bool> EnsureManagedRowReadyAsync(AiMappingRowViewModel row)
    {
        // Mappings that do not need managed-row confirmation pass at once.
        if (!AiGatewayMappingFormRules.RequiresManagedRowConfirmation(row.Model))
        {
            return true;
        }

        if (_confirmManagedRow != null)
        {
            return await _confirmManagedRow();
        }

        var result = await _dialogService.ShowConfirmation(
            T("ai_gateway.model_mapping.managed_row.title"),
            T("ai_gateway.model_mapping.managed_row.message"),
            T("ai_gateway.model_mapping.managed_row.title"),
            false);

        // Only an explicit true proceeds. False or a dismissed dialog returns false.
        return result == true;
    }

    // Helpers
    internal static string? SanitizeInput(string input)
    {
        var sanitized = input.Trim();
        if (sanitized.EndsWith("-1x", StringComparison.Ordinal))
        {
            var baseSlug = sanitized[..^1];
            return baseSlug + "-0.4x";
        }
        // An empty string after trimming becomes null, so an empty input is sent as no value.
        return sanitized.Length == 0 ? null : sanitized;
    }

    internal List<string> AllowedModelsForChannel(string? channelId)
    {
        // A known channel returns its configured models, or its discovered models when the
        // configured list is empty. The channel's own list is returned, not a copy.
        if (channelId is not null)
        {
            var channel = _allChannels.FirstOrDefault(c => string.Equals(c.Id, channelId, StringComparison.Ordinal));
            if (channel is not null)
            {
                var models = channel.Models ?? new List<string>();
                return models.Count > 0 ? models : (channel.DiscoveredModels ?? new List<string>());
            }
        }

        // With no channel, or an unknown one, the result is the union of every channel's
        // discovered models, deduplicated by ordinal comparison. For example, A [b, a] and B [a,
        // c] give [a, b, c] after the culture sort.
        var aggregated = new HashSet<string>(StringComparer.Ordinal);
        var result = new List<string>();
        foreach (var c in _allChannels)
        {
            if (c.DiscoveredModels is not null)
            {
                foreach (var m in c.DiscoveredModels)
                {
                    if (aggregated.Add(m)) result.Add(m);
                }
            }
        }
        result.Sort(StringComparer.CurrentCulture);
        return result;
    }

    private static string T(string key) => LanguageManager.GetTranslatedText(key);

    /// <summary>
    /// Maps the exception to a translation key so the UI shows a localized message instead of the
    /// raw exception text.
    /// </summary>
    private static string AdminErrorText(Exception ex) => T(AiGatewayUiSafety.AdminErrorKey(ex));
}
