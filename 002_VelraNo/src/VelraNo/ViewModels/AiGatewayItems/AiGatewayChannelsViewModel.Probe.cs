/*
 * Drives the add-channel form by deriving display state from stored values: picker indexes for
 * option lists, model-discovery flags, the connectivity test result (TestResult), a background
 * channel probe (the Probe* fields) and a deeper capability probe (CapabilityProbe). Nearly all
 * members are computed getters with no state of their own, so the view sees new values only when
 * change notifications are raised for them. OnProbeTriggerChanged starts a cancellable background
 * probe that owns the CancellationTokenSource in _probeCts, and HandleCancelProbe cancels it and
 * clears every probe and capability value. OnPlanDetected copies a probe's detected plan into the
 * billing structure unless the user typed the name, and the two normalize commands copy a
 * suggested base URL into NewChannelBaseUrl.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayChannelsViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps the probe's PlanDetection.Kind onto a billing structure value through three fixed
        /// comparisons. The first kind maps to a different constant, while the other two are
        /// written back as the same value they matched. A null probe, a null detection or any other
        /// kind leaves NewChannelBillingStructure unchanged.
        /// </summary>
        private void OnPlanDetected(AiChannelProbeResult? probe)
        {
            // Detection never overwrites a value once _nameTypedByUser is set, so user input takes
            // precedence over the probe.
            if (this._nameTypedByUser)
                return;
            string? kind = probe?.PlanDetection?.Kind;
            string? str;
            if (kind == daa.eqy.apC())
                str = daa.eqy.apc();
            else if (kind == daa.eqy.aha())
                str = daa.eqy.aha();
            else if (kind == daa.eqy.Bkn())
                str = daa.eqy.Bkn();
            else
                str = null;
            // Null means the kind was not recognized, so nothing is written and the internal-write
            // flag is never raised.
            if (str == null)
                return;
            // The flag marks this assignment as an internal write for as long as the setter and
            // any change handlers it triggers are running.
            this._settingNameInternally = true;
            try
            {
                this.NewChannelBillingStructure = str;
            }
            finally
            {
                // Reset in finally so the flag is cleared even if a handler triggered by the
                // setter throws.
                this._settingNameInternally = false;
            }
        }

        /// <summary>
        /// Binds the stored billing string to a picker index. The getter maps a value missing from
        /// BillingStructureOptions (IndexOf returns -1) to 0, so an unknown value shows as the
        /// first option. The setter ignores out-of-range indexes such as -1, which leaves the
        /// stored string untouched.
        /// </summary>
        public int NewChannelBillingStructureIndex
        {
            get
            {
                int num = Array.IndexOf<string>(BillingStructureOptions, this.NewChannelBillingStructure);
                return num < 0 ? 0 : num;
            }
            set
            {
                if (value < 0 || value >= BillingStructureOptions.Length)
                    return;
                this.NewChannelBillingStructure = BillingStructureOptions[value];
            }
        }

        /// <summary>
        /// Uses the same two constants that OnPlanDetected can write (aha and apc). A detected plan
        /// of either kind therefore also reveals the subscription expiry field.
        /// </summary>
        public bool NewChannelShowSubscriptionExpiresAt => this.NewChannelBillingStructure == daa.eqy.aha() || this.NewChannelBillingStructure == daa.eqy.apc();

        /// <summary>
        /// Follows the same index pattern over BalanceSourceOptions: an unknown stored value reads
        /// as index 0, and out-of-range writes are dropped.
        /// </summary>
        public int NewChannelBalanceSourceIndex
        {
            get
            {
                int num = Array.IndexOf<string>(BalanceSourceOptions, this.NewChannelBalanceSource);
                return num < 0 ? 0 : num;
            }
            set
            {
                if (value < 0 || value >= BalanceSourceOptions.Length)
                    return;
                this.NewChannelBalanceSource = BalanceSourceOptions[value];
            }
        }

        /// <summary>
        /// Follows the same index pattern over OssBillingKindOptions. It only matters when
        /// NewChannelShowOssBillingKind is true.
        /// </summary>
        public int NewChannelOssBillingKindIndex
        {
            get
            {
                int num = Array.IndexOf<string>(OssBillingKindOptions, this.NewChannelOssBillingKind);
                return num < 0 ? 0 : num;
            }
            set
            {
                if (value < 0 || value >= OssBillingKindOptions.Length)
                    return;
                this.NewChannelOssBillingKind = OssBillingKindOptions[value];
            }
        }

        /// <summary>
        /// The OSS billing kind picker is shown for exactly one balance source value.
        /// </summary>
        public bool NewChannelShowOssBillingKind => this.NewChannelBalanceSource == daa.eqy.Cvy();

        /// <summary>
        /// Follows the same index pattern over QuotaLimitTypeOptions.
        /// </summary>
        public int NewChannelQuotaTypeIndex
        {
            get
            {
                int num = Array.IndexOf<string>(QuotaLimitTypeOptions, this.NewChannelQuotaType);
                return num < 0 ? 0 : num;
            }
            set
            {
                if (value < 0 || value >= QuotaLimitTypeOptions.Length)
                    return;
                this.NewChannelQuotaType = QuotaLimitTypeOptions[value];
            }
        }

        /// <summary>
        /// Follows the same index pattern over QuotaResetPeriodOptions.
        /// </summary>
        public int NewChannelQuotaPeriodIndex
        {
            get
            {
                int num = Array.IndexOf<string>(QuotaResetPeriodOptions, this.NewChannelQuotaPeriod);
                return num < 0 ? 0 : num;
            }
            set
            {
                if (value < 0 || value >= QuotaResetPeriodOptions.Length)
                    return;
                this.NewChannelQuotaPeriod = QuotaResetPeriodOptions[value];
            }
        }

        /// <summary>
        /// The limit input is hidden for two quota types and shown for every other value, including
        /// strings that are not in the option list.
        /// </summary>
        public bool NewChannelShowQuotaLimit => this.NewChannelQuotaType != daa.eqy.afF() && this.NewChannelQuotaType != daa.eqy.aha();

        /// <summary>
        /// True only for the one quota type whose limit is entered in USD. All other visible types
        /// take a non-USD limit.
        /// </summary>
        public bool NewChannelQuotaLimitIsUsd => this.NewChannelQuotaType == daa.eqy.aff();

        public ObservableCollection<AiModelChipViewModel> DiscoveredModels => this._discoveredModels;
        /// <summary>
        /// Recounts the collection on each read, so it changes only when a notification is raised
        /// for it.
        /// </summary>
        public bool HasDiscoveredModels => this.DiscoveredModels.Count > 0;

        /// <summary>
        /// Acts as the inverse of NewChannelUseAllModels. Writing true clears that flag. Writing
        /// false is ignored, so unchecking this control never turns "all models" back on; only
        /// NewChannelUseAllModels itself can do that.
        /// </summary>
        public bool NewChannelUseCustomModels
        {
            get => !this.NewChannelUseAllModels;
            set
            {
                if (!value)
                    return;
                this.NewChannelUseAllModels = false;
            }
        }

        /// <summary>
        /// Rescans every chip on each read, so no separate selection count has to be kept in sync.
        /// </summary>
        public bool HasSelectedModels => this.DiscoveredModels.Any<AiModelChipViewModel>(m => m.IsSelected);

        /// <summary>
        /// Raises one fixed property-change notification first. Then, if at least one chip is
        /// selected at that moment, it empties NewChannelModelsManual, so a chip selection replaces
        /// any manually typed model list.
        /// </summary>
        private void OnDiscoveredModelsChanged()
        {
            this.OnPropertyChanged(daa.eqy.CEG());
            if (!this.HasSelectedModels)
                return;
            this.NewChannelModelsManual = string.Empty;
        }

        /// <summary>
        /// Discovery needs both an idle state and a non-blank API key. Whitespace alone counts as
        /// blank.
        /// </summary>
        public bool CanDiscoverModels => !this.IsDiscovering && !string.IsNullOrWhiteSpace(this.NewChannelApiKey);

        public bool HasTestResult => this.TestResult != null;
        public bool TestSucceeded => this.TestResult?.Success == true;
        /// <summary>
        /// With no result this returns an empty string. A failure returns Error, or empty when that
        /// is null. A success with a latency returns the number followed by a fixed suffix, for
        /// example 120 becomes "120" plus the ajH text. A success without a latency returns a fixed
        /// translated text.
        /// </summary>
        public string TestResultText
        {
            get
            {
                if (this.TestResult == null)
                    return string.Empty;
                if (!this.TestResult.Success)
                    return this.TestResult.Error ?? string.Empty;
                long? latencyMs = this.TestResult.LatencyMs;
                return !latencyMs.HasValue ? LanguageManager.GetTranslatedText(daa.eqy.CWA()) : $"{this.TestResult.LatencyMs}{daa.eqy.ajH()}";
            }
        }
        /// <summary>
        /// Chooses one of three color strings (no result, success, failure) and parses a fresh
        /// brush from it on every read.
        /// </summary>
        public IBrush TestResultBrush => Brush.Parse(this.TestResult == null ? daa.eqy.aFy() : (this.TestSucceeded ? daa.eqy.aFx() : daa.eqy.aFY()));

        /// <summary>
        /// The null-coalescing operator binds looser than ==, so Reachable wins whenever it has a
        /// value. When Reachable is null, the result falls back to Success == true. For example,
        /// Reachable null with Success true gives true, and Reachable false with Success true gives
        /// false. No result at all gives false.
        /// </summary>
        public bool TestReachable => this.TestResult?.Reachable ?? this.TestResult?.Success == true;

        /// <summary>
        /// Unreachable maps to one translated text. Reachable without a latency reuses the same
        /// translated text as TestResultText. Reachable with a latency appends it between two fixed
        /// strings, for example the text, a separator, then "85" and a closing unit string.
        /// </summary>
        public string TestReachableText
        {
            get
            {
                if (this.TestResult == null)
                    return string.Empty;
                if (!this.TestReachable)
                    return LanguageManager.GetTranslatedText(daa.eqy.CWa());
                long? latencyMs = this.TestResult.LatencyMs;
                return !latencyMs.HasValue
                    ? LanguageManager.GetTranslatedText(daa.eqy.CWA())
                    : $"{LanguageManager.GetTranslatedText(daa.eqy.CWA())}{daa.eqy.aee()}{this.TestResult.LatencyMs}{daa.eqy.CWB()}";
            }
        }

        /// <summary>
        /// Collapses the nullable Authenticated flag into three states: null (or no result) gives
        /// Untested, true gives Valid and false gives Invalid.
        /// </summary>
        public AiGatewayChannelsViewModel.AuthState TestAuthState
        {
            get
            {
                bool? authenticated = this.TestResult?.Authenticated;
                return !authenticated.HasValue
                    ? AiGatewayChannelsViewModel.AuthState.Untested
                    : (authenticated.GetValueOrDefault() ? AiGatewayChannelsViewModel.AuthState.Valid : AiGatewayChannelsViewModel.AuthState.Invalid);
            }
        }

        /// <summary>
        /// These three flags are mutually exclusive, since each compares against one value of
        /// TestAuthState.
        /// </summary>
        public bool TestAuthValid => this.TestAuthState == AiGatewayChannelsViewModel.AuthState.Valid;
        public bool TestAuthInvalid => this.TestAuthState == AiGatewayChannelsViewModel.AuthState.Invalid;
        public bool TestAuthUntested => this.TestAuthState == AiGatewayChannelsViewModel.AuthState.Untested;

        /// <summary>
        /// The default branch covers Untested, so any state other than Valid or Invalid falls back
        /// to the untested text.
        /// </summary>
        public string TestAuthText
        {
            get
            {
                switch (this.TestAuthState)
                {
                    case AiGatewayChannelsViewModel.AuthState.Valid:
                        return LanguageManager.GetTranslatedText(daa.eqy.CWb());
                    case AiGatewayChannelsViewModel.AuthState.Invalid:
                        return LanguageManager.GetTranslatedText(daa.eqy.CWC());
                    default:
                        return LanguageManager.GetTranslatedText(daa.eqy.CWc());
                }
            }
        }

        /// <summary>
        /// True when any one of RemainingUsd, TotalUsd or UsedUsd has a value. The nested checks
        /// test them in that order and stop at the first value found.
        /// </summary>
        public bool ShowTestBalance
        {
            get
            {
                TestChannelBalance? balance = this.TestResult?.Balance;
                if (balance == null)
                    return false;
                double? nullable1 = balance.RemainingUsd;
                if (!nullable1.HasValue)
                {
                    nullable1 = balance.TotalUsd;
                    if (!nullable1.HasValue)
                        return balance.UsedUsd.HasValue;
                }
                return true;
            }
        }

        /// <summary>
        /// Remaining and total together use a two-value format, for example remaining 12.5 of total
        /// 50. Remaining alone uses a one-value format. Total alone reuses that one-value format
        /// with the total. Any other combination returns empty. The invariant culture keeps '.' as
        /// the decimal separator whatever the UI language is.
        /// </summary>
        public string TestBalanceText
        {
            get
            {
                TestChannelBalance? balance = this.TestResult?.Balance;
                if (balance == null)
                    return string.Empty;
                string str = LanguageManager.GetTranslatedText(daa.eqy.CWD());
                System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
                double? nullable;
                if (balance.RemainingUsd.HasValue)
                {
                    nullable = balance.TotalUsd;
                    if (nullable.HasValue)
                        return $"{str}{daa.eqy.WK()}{string.Format(invariantCulture, daa.eqy.afg(), balance.RemainingUsd.Value, balance.TotalUsd.Value)}";
                }
                if (balance.RemainingUsd.HasValue)
                    return $"{str}{daa.eqy.WK()}{string.Format(invariantCulture, daa.eqy.aHS(), balance.RemainingUsd.Value)}";
                nullable = balance.TotalUsd;
                return nullable.HasValue ? $"{str}{daa.eqy.WK()}{string.Format(invariantCulture, daa.eqy.aHS(), balance.TotalUsd!.Value)}" : string.Empty;
            }
        }

        /// <summary>
        /// Shown whenever ModelsCount has a value, including zero.
        /// </summary>
        public bool ShowTestModelsAvailable => this.TestResult?.ModelsCount.HasValue == true;

        /// <summary>
        /// Formats the count into a translated template. When a non-empty preview exists, it
        /// appends a separator and at most the first three names. For example, a preview of [a, b,
        /// c, d] adds "a", "b" and "c" joined by the aHA separator, and "d" is dropped.
        /// </summary>
        public string TestModelsAvailableText
        {
            get
            {
                if (!this.ShowTestModelsAvailable)
                    return string.Empty;
                string str = string.Format(LanguageManager.GetTranslatedText(daa.eqy.CWd()), this.TestResult!.ModelsCount);
                List<string>? modelsPreview = this.TestResult.ModelsPreview;
                if (modelsPreview != null)
                {
                    if (modelsPreview.Count > 0)
                    {
                        string str2 = string.Join(daa.eqy.aHA(), modelsPreview.Take<string>(3));
                        str = str + daa.eqy.wN() + str2;
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Hidden when UpstreamKind is empty or equals one fixed value. HasProbedUpstreamKind
        /// excludes the same value.
        /// </summary>
        public bool ShowTestUpstreamKind
        {
            get
            {
                if (string.IsNullOrEmpty(this.TestResult?.UpstreamKind))
                    return false;
                return this.TestResult.UpstreamKind != daa.eqy.aFz();
            }
        }

        /// <summary>
        /// Five known kinds map to translated labels, and any other kind is shown as its raw
        /// string. ProbeDetectedText repeats this mapping, so a new kind must be added to both.
        /// </summary>
        public string TestUpstreamKindText
        {
            get
            {
                if (!this.ShowTestUpstreamKind)
                    return string.Empty;
                string str1 = LanguageManager.GetTranslatedText(daa.eqy.CWE());
                string? kind = this.TestResult?.UpstreamKind;
                string str2;
                if (kind == daa.eqy.afA())
                    str2 = LanguageManager.GetTranslatedText(daa.eqy.afc());
                else if (kind == daa.eqy.afa())
                    str2 = LanguageManager.GetTranslatedText(daa.eqy.afD());
                else if (kind == daa.eqy.afB())
                    str2 = LanguageManager.GetTranslatedText(daa.eqy.afd());
                else if (kind == daa.eqy.afb())
                    str2 = LanguageManager.GetTranslatedText(daa.eqy.afE());
                else if (kind == daa.eqy.afC())
                    str2 = LanguageManager.GetTranslatedText(daa.eqy.afe());
                else
                    str2 = kind ?? string.Empty;
                return $"{str1}{daa.eqy.WK()}{str2}";
            }
        }

        /// <summary>
        /// Offers the normalized URL only when it differs from the current base URL ignoring case.
        /// A URL that differs only in letter case is therefore never suggested.
        /// </summary>
        public bool ShowTestNormalizeSuggestion => !string.IsNullOrEmpty(this.TestResult?.NormalizedBaseUrl) && !string.Equals(this.TestResult.NormalizedBaseUrl, this.NewChannelBaseUrl, StringComparison.OrdinalIgnoreCase);

        public string TestNormalizeSuggestionText => !this.ShowTestNormalizeSuggestion ? string.Empty : string.Format(LanguageManager.GetTranslatedText(daa.eqy.CWe()), this.TestResult!.NormalizedBaseUrl);

        /// <summary>
        /// The toolkit generates a command from this method; its name drops the leading "On",
        /// giving ApplyTestNormalizeSuggestionCommand.
        /// </summary>
        [RelayCommand]
        private void OnApplyTestNormalizeSuggestion()
        {
            string? normalizedBaseUrl = this.TestResult?.NormalizedBaseUrl;
            // Reads the URL once into a local, so the check and the assignment see the same value.
            if (string.IsNullOrEmpty(normalizedBaseUrl))
                return;
            this.NewChannelBaseUrl = normalizedBaseUrl;
            // These getters read NewChannelBaseUrl but hold no state, so the two extra
            // notifications are what makes them refresh after the URL changes.
            this.OnPropertyChanged(daa.eqy.Fr());
            this.OnPropertyChanged(daa.eqy.FS());
        }

        /// <summary>
        /// Shown only for a failed result that carries at least one of ErrorMessage or Error.
        /// </summary>
        public bool ShowTestErrorMessage
        {
            get
            {
                if (this.TestResult == null || this.TestResult.Success)
                    return false;
                return !string.IsNullOrEmpty(this.TestResult.ErrorMessage) || !string.IsNullOrEmpty(this.TestResult.Error);
            }
        }

        public string TestErrorMessageText
        {
            get
            {
                // Prefers ErrorMessage over Error. A non-empty ErrorCode is appended between two
                // fixed strings after the message, and without a code the message is returned
                // alone.
                string str1 = this.TestResult?.ErrorMessage ?? this.TestResult?.Error ?? string.Empty;
                string? str2 = this.TestResult?.ErrorCode;
                return !string.IsNullOrEmpty(str2) ? $"{str1}{daa.eqy.CWF()}{str2}{daa.eqy.aNw()}" : str1;
            }
        }

        public bool HasTestSuggestions
        {
            get
            {
                List<string>? suggestions = this.TestResult?.Suggestions;
                return suggestions != null && suggestions.Count > 0;
            }
        }

        /// <summary>
        /// Copies into a new list on each read, and a null Suggestions value becomes an empty list.
        /// Callers therefore never get null or the result's own list.
        /// </summary>
        public IReadOnlyList<string> TestSuggestions => (this.TestResult?.Suggestions ?? new List<string>()).ToList<string>();

        /// <summary>
        /// Testing is allowed whenever no test is running. Unlike discovery, it does not require an
        /// API key here.
        /// </summary>
        public bool CanTestConnectivity => !this.IsTesting;

        // MARK: - 渠道探测
        public string ProbeStatusText => !this.IsProbing ? string.Empty : LanguageManager.GetTranslatedText(daa.eqy.CWf());
        public bool ShowProbeStatus => this.IsProbing;
        /// <summary>
        /// Treats the same fixed kind as ShowTestUpstreamKind does as "nothing detected".
        /// </summary>
        public bool HasProbedUpstreamKind => !string.IsNullOrEmpty(this.ProbeUpstreamKind) && this.ProbeUpstreamKind != daa.eqy.aFz();

        /// <summary>
        /// Translates the detected kind with the same five-way mapping as TestUpstreamKindText,
        /// then formats the label into a translated "detected" template.
        /// </summary>
        public string ProbeDetectedText
        {
            get
            {
                if (!this.HasProbedUpstreamKind)
                    return string.Empty;
                string? kind = this.ProbeUpstreamKind;
                string str1;
                if (kind == daa.eqy.afA())
                    str1 = LanguageManager.GetTranslatedText(daa.eqy.afc());
                else if (kind == daa.eqy.afa())
                    str1 = LanguageManager.GetTranslatedText(daa.eqy.afD());
                else if (kind == daa.eqy.afB())
                    str1 = LanguageManager.GetTranslatedText(daa.eqy.afd());
                else if (kind == daa.eqy.afb())
                    str1 = LanguageManager.GetTranslatedText(daa.eqy.afE());
                else if (kind == daa.eqy.afC())
                    str1 = LanguageManager.GetTranslatedText(daa.eqy.afe());
                else
                    str1 = kind ?? string.Empty;
                return string.Format(LanguageManager.GetTranslatedText(daa.eqy.CWG()), str1);
            }
        }

        /// <summary>
        /// Follows the same rule as the test suggestion: the URL must be non-empty and differ from
        /// the current base URL ignoring case. It also shares the same translated template.
        /// </summary>
        public bool ShowProbeNormalizeSuggestion => !string.IsNullOrEmpty(this.ProbeNormalizedBaseUrl) && !string.Equals(this.ProbeNormalizedBaseUrl, this.NewChannelBaseUrl, StringComparison.OrdinalIgnoreCase);

        public string ProbeSuggestNormalizeText => !this.ShowProbeNormalizeSuggestion ? string.Empty : string.Format(LanguageManager.GetTranslatedText(daa.eqy.CWe()), this.ProbeNormalizedBaseUrl);

        /// <summary>
        /// Generates ApplyProbeNormalizeSuggestionCommand. It notifies two fixed names after the
        /// write, so getters that read NewChannelBaseUrl refresh.
        /// </summary>
        [RelayCommand]
        private void OnApplyProbeNormalizeSuggestion()
        {
            if (string.IsNullOrEmpty(this.ProbeNormalizedBaseUrl))
                return;
            this.NewChannelBaseUrl = this.ProbeNormalizedBaseUrl;
            this.OnPropertyChanged(daa.eqy.FY());
            this.OnPropertyChanged(daa.eqy.Fy());
        }

        public bool HasProbeError => !string.IsNullOrEmpty(this.ProbeErrorMessage);
        /// <summary>
        /// Always passes the message through string.Format with the translated template.
        /// </summary>
        public string ProbeErrorText => !this.HasProbeError ? string.Empty : string.Format(LanguageManager.GetTranslatedText(daa.eqy.CWg()), this.ProbeErrorMessage);

        /// <summary>
        /// Runs only while a channel is being added, a provider is selected and the base URL is not
        /// blank. Each call supersedes the previous probe: the old token is cancelled before a new
        /// source is created, so a stale probe can see cancellation through its own token.
        /// </summary>
        private void OnProbeTriggerChanged()
        {
            if (!this.IsAddingChannel)
                return;
            if (this.SelectedProvider?.Provider == null || string.IsNullOrWhiteSpace(this.NewChannelBaseUrl))
                return;
            // The old source is cancelled before it is disposed, so any running probe observes
            // cancellation before the field points at the new source.
            this._probeCts?.Cancel();
            this._probeCts?.Dispose();
            this._probeCts = new CancellationTokenSource();
            CancellationToken token = this._probeCts.Token;
            // The token passed to Task.Run means a probe cancelled before it starts never runs its
            // delegate. The returned task is discarded.
            _ = Task.Run(async () => await this.RunProbeAsync(token), token);
        }

        /// <summary>
        /// Cancels any running probe and sets _probeCts to null, so the next trigger creates a
        /// fresh source. The null-conditional calls make repeated cancels harmless. It then clears
        /// every basic and capability probe value, so the form shows no stale results.
        /// </summary>
        private void HandleCancelProbe()
        {
            this._probeCts?.Cancel();
            this._probeCts?.Dispose();
            this._probeCts = null;
            this.IsProbing = false;
            this.ProbeUpstreamKind = null;
            this.ProbeNormalizedBaseUrl = null;
            this.ProbeErrorMessage = null;
            this.IsCapabilityProbing = false;
            this.CapabilityProbe = null;
            this.IsCapabilityErrorsExpanded = false;
        }

        /// <summary>
        /// Replaceable delegate behind the basic probe. It is stored in _probeAction and can be
        /// null.
        /// </summary>
        internal Func<ChannelProbeRequest, Task<AiChannelProbeResult?>>? ProbeAction
        {
            get => this._probeAction;
            set => this._probeAction = value;
        }

        /// <summary>
        /// Replaceable delegate for the deeper probe, keyed by a single string. It is stored in
        /// _deepProbeAction.
        /// </summary>
        internal Func<string, Task<AiChannelProbeResult?>>? DeepProbeAction
        {
            get => this._deepProbeAction;
            set => this._deepProbeAction = value;
        }

        public bool HasCapabilityProbeError => !string.IsNullOrEmpty(this.CapabilityProbeErrorMessage);

        /// <summary>
        /// If the translated template contains the fixed marker from ajB, the message is formatted
        /// into it. Otherwise the message is appended after a separator, so a translation without
        /// the marker still shows the message.
        /// </summary>
        public string CapabilityProbeErrorText
        {
            get
            {
                if (!this.HasCapabilityProbeError)
                    return string.Empty;
                string translatedText = LanguageManager.GetTranslatedText(daa.eqy.CWg());
                return !translatedText.Contains(daa.eqy.ajB(), StringComparison.Ordinal) ? $"{translatedText}{daa.eqy.WK()}{this.CapabilityProbeErrorMessage}" : string.Format(translatedText, this.CapabilityProbeErrorMessage);
            }
        }

        [RelayCommand]
        private void OnToggleCapabilityErrorsExpanded() => this.IsCapabilityErrorsExpanded = !this.IsCapabilityErrorsExpanded;

        /// <summary>显示深度能力摘要条：探测中或已有结果/错误时可见。</summary>
        public bool ShowCapabilitySummary => this.IsCapabilityProbing || this.CapabilityProbe != null || this.HasCapabilityProbeError;

        /// <summary>已有可展示的能力事实（可用时）。</summary>
        public bool HasCapabilityFacts => this.CapabilityProbe != null;

        /// <summary>
        /// Shared fallback text for any fact whose state is neither Yes nor No.
        /// </summary>
        private static string CapabilityUnknown() => LanguageManager.GetTranslatedText(daa.eqy.CWH());

        /// <summary>
        /// Builds each fact line as a translated label, a fixed separator and the value text.
        /// </summary>
        private static string FactText(string factLabelKey, string valueText) => $"{LanguageManager.GetTranslatedText(factLabelKey)}{daa.eqy.WK()}{valueText}";

        /// <summary>
        /// Icon, brush and text all derive from this one state, so the three always agree for the
        /// protocols fact.
        /// </summary>
        private ProbeFactState CapabilityProtocolsState => AiGatewayUiSafety.ProbeProtocolEndpointsState(this.CapabilityProbe?.ProtocolEndpoints);

        public string CapabilityProtocolsIcon => AiGatewayUiSafety.ProbeFactIcon(this.CapabilityProtocolsState);

        public IBrush CapabilityProtocolsBrush => Brush.Parse(AiGatewayUiSafety.ProbeFactColorHex(this.CapabilityProtocolsState));

        public string CapabilityProtocolsText
        {
            get
            {
                string str;
                switch (this.CapabilityProtocolsState)
                {
                    case ProbeFactState.Yes:
                        // Sorts the endpoint keys ordinally so the list does not depend on
                        // dictionary order or culture, renames known keys, then joins them. The
                        // null-forgiving operators assume that a Yes state comes with non-null
                        // ProtocolEndpoints.
                        str = string.Join(daa.eqy.aHb(), this.CapabilityProbe!.ProtocolEndpoints.Keys.OrderBy<string, string>(k => k, StringComparer.Ordinal).Select<string, string>(AiGatewayChannelsViewModel.CapabilityProtocolToken));
                        break;
                    case ProbeFactState.No:
                        str = LanguageManager.GetTranslatedText(daa.eqy.CWh());
                        break;
                    default:
                        str = AiGatewayChannelsViewModel.CapabilityUnknown();
                        break;
                }
                return AiGatewayChannelsViewModel.FactText(daa.eqy.CWI(), str);
            }
        }

        /// <summary>
        /// Renames three known keys to display tokens. Any other key passes through unchanged.
        /// </summary>
        private static string CapabilityProtocolToken(string key)
        {
            if (key == daa.eqy.aHK())
                return daa.eqy.aal();
            if (key == daa.eqy.aHN())
                return daa.eqy.aaM();
            if (key == daa.eqy.aHp())
                return daa.eqy.aam();
            return key;
        }

        /// <summary>
        /// State for the discovered-models fact. Its icon, brush and text are derived the same way
        /// as the protocols fact.
        /// </summary>
        private ProbeFactState CapabilityModelsState => AiGatewayUiSafety.ProbeDiscoveredModelsState(this.CapabilityProbe?.DiscoveredModels);

        public string CapabilityModelsIcon => AiGatewayUiSafety.ProbeFactIcon(this.CapabilityModelsState);
        public IBrush CapabilityModelsBrush => Brush.Parse(AiGatewayUiSafety.ProbeFactColorHex(this.CapabilityModelsState));

        public string CapabilityModelsText
        {
            get
            {
                string str;
                switch (this.CapabilityModelsState)
                {
                    case ProbeFactState.Yes:
                        str = AiGatewayChannelsViewModel.CapabilityModelsPreview(this.CapabilityProbe!.DiscoveredModels);
                        break;
                    case ProbeFactState.No:
                        str = LanguageManager.GetTranslatedText(daa.eqy.CWi());
                        break;
                    default:
                        str = AiGatewayChannelsViewModel.CapabilityUnknown();
                        break;
                }
                return AiGatewayChannelsViewModel.FactText(daa.eqy.CWJ(), str);
            }
        }

        /// <summary>
        /// Lists at most three names. When the translated template contains the marker, the count
        /// and the names are formatted into it, for example 10 models give 10 and "a, b, c".
        /// Otherwise the text is built from the count, a separator, the names and a closing string.
        /// </summary>
        private static string CapabilityModelsPreview(IReadOnlyList<string> models)
        {
            string str1 = string.Join(daa.eqy.aHA(), models.Take<string>(3));
            string str2 = LanguageManager.GetTranslatedText(daa.eqy.CWj());
            return !str2.Contains(daa.eqy.ajB(), StringComparison.Ordinal) ? $"{models.Count}{daa.eqy.aee()}{str1}{daa.eqy.aeF()}" : string.Format(str2, models.Count, str1);
        }

        /// <summary>
        /// State for the plan fact, read from PlanDetection.
        /// </summary>
        private ProbeFactState CapabilityPlanState => AiGatewayUiSafety.ProbePlanDetectionState(this.CapabilityProbe?.PlanDetection);

        public string CapabilityPlanIcon => AiGatewayUiSafety.ProbeFactIcon(this.CapabilityPlanState);
        public IBrush CapabilityPlanBrush => Brush.Parse(AiGatewayUiSafety.ProbeFactColorHex(this.CapabilityPlanState));

        /// <summary>
        /// Only Yes has its own wording here, translated from the detected kind. A No state falls
        /// through to the unknown text.
        /// </summary>
        public string CapabilityPlanText
        {
            get
            {
                string valueText = this.CapabilityPlanState == ProbeFactState.Yes ? LanguageManager.GetTranslatedText(AiGatewayUiSafety.ProbePlanKindKey(this.CapabilityProbe!.PlanDetection!.Kind)) : AiGatewayChannelsViewModel.CapabilityUnknown();
                return AiGatewayChannelsViewModel.FactText(daa.eqy.CWK(), valueText);
            }
        }

        /// <summary>
        /// State for whether endpoints accept the names this fact tracks, read from
        /// EndpointCapabilities.
        /// </summary>
        private ProbeFactState CapabilityClaudeNamesState => AiGatewayUiSafety.ProbeClaudeNamesState(this.CapabilityProbe?.EndpointCapabilities);
        public string CapabilityClaudeNamesIcon => AiGatewayUiSafety.ProbeFactIcon(this.CapabilityClaudeNamesState);
        public IBrush CapabilityClaudeNamesBrush => Brush.Parse(AiGatewayUiSafety.ProbeFactColorHex(this.CapabilityClaudeNamesState));

        public string CapabilityClaudeNamesText
        {
            get
            {
                string str;
                switch (this.CapabilityClaudeNamesState)
                {
                    case ProbeFactState.Yes:
                        str = LanguageManager.GetTranslatedText(daa.eqy.CWk());
                        break;
                    case ProbeFactState.No:
                        str = LanguageManager.GetTranslatedText(daa.eqy.CWL());
                        break;
                    default:
                        str = AiGatewayChannelsViewModel.CapabilityUnknown();
                        break;
                }
                return AiGatewayChannelsViewModel.FactText(daa.eqy.CWl(), str);
            }
        }

        /// <summary>
        /// State for the tier-aware fact, also read from EndpointCapabilities, so both facts change
        /// together when that value changes.
        /// </summary>
        private ProbeFactState CapabilityTierAwareState => AiGatewayUiSafety.ProbeTierAwareState(this.CapabilityProbe?.EndpointCapabilities);
        public string CapabilityTierAwareIcon => AiGatewayUiSafety.ProbeFactIcon(this.CapabilityTierAwareState);
        public IBrush CapabilityTierAwareBrush => Brush.Parse(AiGatewayUiSafety.ProbeFactColorHex(this.CapabilityTierAwareState));

        public string CapabilityTierAwareText
        {
            get
            {
                string str;
                switch (this.CapabilityTierAwareState)
                {
                    case ProbeFactState.Yes:
                        str = LanguageManager.GetTranslatedText(daa.eqy.CWM());
                        break;
                    case ProbeFactState.No:
                        str = LanguageManager.GetTranslatedText(daa.eqy.CWm());
                        break;
                    default:
                        str = AiGatewayChannelsViewModel.CapabilityUnknown();
                        break;
                }
                return AiGatewayChannelsViewModel.FactText(daa.eqy.CWN(), str);
            }
        }

        /// <summary>
        /// True only when the capability probe reported at least one error.
        /// </summary>
        public bool HasCapabilityErrors
        {
            get
            {
                List<AiChannelProbeError>? errors = this.CapabilityProbe?.Errors;
                return errors != null && errors.Count > 0;
            }
        }

        /// <summary>
        /// Converts each error to one display line. A missing probe or a null error list gives an
        /// empty list, never null.
        /// </summary>
        public IReadOnlyList<string> CapabilityErrorLines => (this.CapabilityProbe?.Errors ?? new List<AiChannelProbeError>()).Select<AiChannelProbeError, string>(e => AiGatewayUiSafety.ProbeErrorLine(e)).ToList<string>();
    }
}
