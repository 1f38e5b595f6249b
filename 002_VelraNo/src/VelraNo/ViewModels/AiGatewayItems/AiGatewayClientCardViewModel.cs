/*
 * A view model for one AI client's card on the gateway page, built from text keys plus detect,
 * connect and disconnect delegates supplied by its creator. It holds no client logic of its own:
 * `DetectState`, `ConnectAsync` and `DisconnectAsync` only forward to those delegates, and the
 * caller feeds the result back into `State`. `State` then drives the status text and colors and
 * the `CanSetup`, `CanSwitch`, `CanDisconnect` and `CanBatchSetup` flags. The key binding is read
 * from the shared UI settings under the card's `ClientKind`. Changes to the state and to the batch
 * selection are reported to the owner through two callbacks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayClientCardViewModel : ObservableObject
{
    /// <summary>
    /// The display name and base URL are passed through `Tr` on each read, so they hold language
    /// keys, or text that `LanguageManager` maps.
    /// </summary>
    private readonly string _displayName;
    private readonly string _i18nPrefix;
    private readonly string _keyName;
    private readonly string _baseUrl;
    private readonly string _configPath;
    /// <summary>
    /// These three delegates do the real client work. The card calls them only through
    /// `DetectState`, `ConnectAsync` and `DisconnectAsync`.
    /// </summary>
    private readonly Func<AiClientTakeoverState> _detect;
    private readonly Func<AiGatewayConnectService.SetupKeyChoice, AiGatewayConnectService.SetupModelChoice,
        Task<AiClientActionResult>> _connect;
    private readonly Func<Task<AiClientDisconnectResult>> _disconnect;
    /// <summary>
    /// Optional. When it is null, `ReceiptMatches` falls back to treating only a blank expected
    /// model as a match.
    /// </summary>
    private readonly Func<string, bool>? _receiptModelMatches;
    private readonly Func<string?>? _currentCredential;

    public string DisplayName => Tr(_displayName);
    public string I18nPrefix => _i18nPrefix;
    public string KeyName => _keyName;
    public string BaseUrl => Tr(_baseUrl);
    public string ConfigPath => _configPath;

    /// <summary>The client's onboarding kind, if it has one.</summary>
    public AiGatewayOnboardingClientKind? OnboardingKind { get; }

    /// <summary>Canonical CLIENT_* key for brand-icon resolution.</summary>
    public string ClientKind => I18nPrefix switch
    {
        "codeX" => AiGatewayClientKinds.Codex,
        "claudeCode" => AiGatewayClientKinds.ClaudeCode,
        "openclaw" => AiGatewayClientKinds.OpenClaw,
        // the Clients page's cards (AiGatewayClientsViewModel's constructor) name their kind by their language prefix
        "AI.Clients.Claude" => "ClaudeCode",
        "AI.Clients.Codex" => "Codex",
        "AI.Clients.Qwen" => "QwenCode",
        "AI.Clients.Kimi" => "KimiCli",
        "AI.Clients.CodeBuddy" => "CodeBuddy",
        "AI.Clients.OpenCode" => "OpenCode",
        "AI.Clients.Crush" => "Crush",
        _ => I18nPrefix,
    };

    /// <summary>
    /// Resolved from `ClientKind`. For prefixes the switch does not list, the raw `I18nPrefix` is
    /// what reaches the icon lookup.
    /// </summary>
    public string ClientIconName => AiGatewayClientIcons.Resolve(ClientKind);

    /// <summary>
    /// Each state change re-raises every derived status and capability property listed here. The
    /// views bind those properties, so they update without separate setters.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusColor))]
    [NotifyPropertyChangedFor(nameof(CanSetup))]
    [NotifyPropertyChangedFor(nameof(CanSwitch))]
    [NotifyPropertyChangedFor(nameof(CanDisconnect))]
    [NotifyPropertyChangedFor(nameof(CanBatchSetup))]
    private AiClientTakeoverState _state = AiClientTakeoverState.NotConnected;

    /// <summary>
    /// Runs only when the generated setter sees a different value. Assigning the same state again
    /// does not call `StateChanged`.
    /// </summary>
    partial void OnStateChanged(AiClientTakeoverState value) => StateChanged?.Invoke();

    /// <summary>Set by the Clients page: its connected count follows the cards' states.</summary>
    internal Action? StateChanged { get; set; }

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MessageBrush))]
    private AiClientMessageLevel _messageLevel;

    /// <summary>
    /// Only matters for connected cards: it lets a Verified or ConnectedUnverified card still count
    /// as batch-setup eligible.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanBatchSetup))]
    private bool _hasBatchManagedKey;

    [ObservableProperty]
    private bool _isBatchSelected;

    /// <summary>
    /// Tells the owner a checkbox toggled, so it can recount the batch selection.
    /// </summary>
    partial void OnIsBatchSelectedChanged(bool value)
        => BatchSelectionChanged?.Invoke();

    internal Action? BatchSelectionChanged { get; set; }

    /// <summary>
    /// Arguments are stored as given, with no null checks. A null `detect`, `connect` or
    /// `disconnect` fails only when its method is called.
    /// </summary>
    public AiGatewayClientCardViewModel(
        string displayName,
        string i18nPrefix,
        string keyName,
        string baseUrl,
        string configPath,
        Func<AiClientTakeoverState> detect,
        Func<AiGatewayConnectService.SetupKeyChoice, AiGatewayConnectService.SetupModelChoice,
            Task<AiClientActionResult>> connect,
        Func<Task<AiClientDisconnectResult>> disconnect,
        AiGatewayOnboardingClientKind? onboardingKind = null,
        Func<string, bool>? receiptModelMatches = null,
        Func<string?>? currentCredential = null)
    {
        _displayName = displayName;
        _i18nPrefix = i18nPrefix;
        _keyName = keyName;
        _baseUrl = baseUrl;
        _configPath = configPath;
        _detect = detect;
        _connect = connect;
        _disconnect = disconnect;
        OnboardingKind = onboardingKind;
        _receiptModelMatches = receiptModelMatches;
        _currentCredential = currentCredential;
    }

    // Without a receipt check, only an empty expected model counts as a match.
    internal bool ReceiptMatches(string? expectedModel)
        => _receiptModelMatches?.Invoke(expectedModel!) ?? string.IsNullOrWhiteSpace(expectedModel);

    /// <summary>
    /// Null when no credential delegate was supplied or when it returns null.
    /// </summary>
    internal string? CurrentCredential() => _currentCredential?.Invoke();

    /// <summary>
    /// Turns a missing credential into an empty string, so callers always get a non-null token.
    /// </summary>
    internal string Token() => CurrentCredential() ?? string.Empty;

    public string ClientName => DisplayName;

    // The key this client was connected with (the page's binding, saved in the UI settings).
    private AiGatewayClientBinding? Binding =>
        UISettingsService.Instance.Settings.Ai.AiGatewayClientBindings.TryGetValue(ClientKind, out var binding) ? binding : null;

    /// <summary>
    /// Read fresh from the shared settings on every access, keyed by `ClientKind`. A prefix that
    /// maps to a different kind finds a different binding, or none.
    /// </summary>
    public string ManagedKeyId => Binding?.KeyId ?? string.Empty;
    public string KeyId => ManagedKeyId;
    /// <summary>
    /// A card whose key binding exists but which is not connected here has a managed key that is
    /// not current.
    /// </summary>
    public bool HasManagedKeyForTarget => ManagedKeyId.Length > 0;
    public bool ManagedKeyIsCurrent => HasManagedKeyForTarget && CanDisconnect;

    /// <summary>Set by the page when the gateway lists the bound key as revoked.</summary>
    public bool ManagedKeyRevoked { get; set; }

    /// <summary>A card has one option (no variants): no option name.</summary>
    public string OptionName => string.Empty;

    /// <summary>The name a new key for this client gets (the bound key's name when there is one).</summary>
    public string TargetTokenName => Binding?.KeyName ?? $"{ClientKind}-{DateTime.Now:yyMMddHHmmss}";

    /// <summary>The card is part of the batch setup shown.</summary>
    public bool InBatchVisibleScope => IsBatchSelected;

    /// <summary>Per-card inline result / progress line; null clears it.</summary>
    [ObservableProperty]
    private string? _message;

    /// <summary>Color for the inline message by its level.</summary>
    public IBrush? MessageBrush => MessageLevel switch
    {
        AiClientMessageLevel.Success => new SolidColorBrush(Avalonia.Media.Color.Parse("#1677FF")),
        AiClientMessageLevel.Warning => new SolidColorBrush(Avalonia.Media.Color.Parse("#FFA454")),
        AiClientMessageLevel.Error => new SolidColorBrush(Avalonia.Media.Color.Parse("#FF4D4F")),
        _ => new SolidColorBrush(Avalonia.Media.Color.Parse("#999999")),
    };

    /// <summary>
    /// Clearing the text with null also resets the level to Neutral, so `MessageBrush` returns to
    /// the grey default whatever level was passed.
    /// </summary>
    public void SetMessage(string? text, AiClientMessageLevel level)
    {
        Message = text;
        MessageLevel = text is null ? AiClientMessageLevel.Neutral : level;
    }

    /// <summary>Success/error shape.</summary>
    public void SetMessage(string? text, bool succeeded)
        => SetMessage(text, succeeded ? AiClientMessageLevel.Success : AiClientMessageLevel.Error);

    /// <summary>
    /// Only NotConnected, and any unlisted state, falls to the last arm. There the key is built per
    /// client, for example `StatusNotConnected + "codeX" + NotConnectedSuffix` for the prefix
    /// "codeX", and then translated.
    /// </summary>
    public string StatusText => State switch
    {
        AiClientTakeoverState.Verified                => Tr(CliKeys.StatusVerified),
        AiClientTakeoverState.ConnectedUnverified     => Tr(CliKeys.StatusConnectedUnverified),
        AiClientTakeoverState.ConnectedElsewhere      => Tr(CliKeys.StatusConnectedOther),
        AiClientTakeoverState.NotInstalled            => Tr(CliKeys.StatusNotInstalled),
        AiClientTakeoverState.RecentFailure           => Tr(CliKeys.StatusRecentFailure),
        AiClientTakeoverState.Unknown                 => Tr(CliKeys.StatusUnknown),
        _                                             => Tr(CliKeys.StatusNotConnected + I18nPrefix + CliKeys.NotConnectedSuffix),
    };

    /// <summary>
    /// ConnectedUnverified, NotConnected, NotInstalled and Unknown all share the default arm here.
    /// </summary>
    public IBrush StatusColor => State switch
    {
        AiClientTakeoverState.Verified                => new SolidColorBrush(Avalonia.Media.Color.Parse("#36CFC9")),
        AiClientTakeoverState.ConnectedElsewhere      => new SolidColorBrush(Avalonia.Media.Color.Parse("#FFA454")),
        AiClientTakeoverState.RecentFailure           => new SolidColorBrush(Avalonia.Media.Color.Parse("#FF4D4F")),
        _                                             => new SolidColorBrush(Avalonia.Media.Color.Parse("#E5E5E5")),
    };

    /// <summary>
    /// Same state split as `StatusColor`, but with a separate palette for the text. Verified text
    /// is blue while its status color is teal.
    /// </summary>
    public IBrush StatusTextColor => State switch
    {
        AiClientTakeoverState.Verified                => new SolidColorBrush(Avalonia.Media.Color.Parse("#1677FF")),
        AiClientTakeoverState.ConnectedElsewhere      => new SolidColorBrush(Avalonia.Media.Color.Parse("#FFA454")),
        AiClientTakeoverState.RecentFailure           => new SolidColorBrush(Avalonia.Media.Color.Parse("#FF4D4F")),
        _                                             => new SolidColorBrush(Avalonia.Media.Color.Parse("#999999")),
    };

    // Connect/retry: when not connected, a recent failure, or can't tell
    public bool CanSetup => State is
        AiClientTakeoverState.NotConnected or
        AiClientTakeoverState.NotInstalled or
        AiClientTakeoverState.RecentFailure or
        AiClientTakeoverState.Unknown;

    // Switch path — the client is bound to another gateway; re-running
    // Connect re-binds it to this one.
    public bool CanSwitch => State == AiClientTakeoverState.ConnectedElsewhere;

    // Disconnect only applies while the client is connected to this gateway.
    public bool CanDisconnect => State is AiClientTakeoverState.Verified or AiClientTakeoverState.ConnectedUnverified;

    /// <summary>
    /// An alias of `CanDisconnect`: true only for Verified or ConnectedUnverified.
    /// </summary>
    public bool IsConnected => CanDisconnect;

    /// <summary>
    /// A card that can be set up or switched is always eligible. A connected card is eligible only
    /// with `HasBatchManagedKey`; for example, Verified without that flag gives false.
    /// </summary>
    public bool CanBatchSetup => CanSetup || CanSwitch || (CanDisconnect && HasBatchManagedKey);

    /// <summary>
    /// Returns the detected state but does not assign `State`. The caller must store it for the
    /// status properties to change.
    /// </summary>
    public AiClientTakeoverState DetectState() => _detect();

    /// <summary>
    /// Forwards straight to the supplied delegate. `IsBusy`, `State` and `Message` are left for the
    /// caller to update around the call.
    /// </summary>
    public Task<AiClientActionResult> ConnectAsync(
        AiGatewayConnectService.SetupKeyChoice keyChoice,
        AiGatewayConnectService.SetupModelChoice modelChoice)
        => _connect(keyChoice, modelChoice);

    /// <summary>
    /// Like `ConnectAsync`, this only forwards. The card's state is not refreshed afterward.
    /// </summary>
    public Task<AiClientDisconnectResult> DisconnectAsync() => _disconnect();

    /// <summary>
    /// Every translated string on the card, including the status keys, goes through this single
    /// lookup.
    /// </summary>
    private static string Tr(string key) => LanguageManager.GetTranslatedText(key);
}
