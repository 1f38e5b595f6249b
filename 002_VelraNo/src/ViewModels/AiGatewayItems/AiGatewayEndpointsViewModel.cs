/*
 * Builds the display data for the AI gateway endpoints page (a base URL, a list of endpoint rows
 * and two shell environment snippets) and provides commands that copy them to the clipboard. The
 * base URL is either the loopback listener on ProxyPort or a fixed domain, chosen by whether a
 * matching website record in the database is enabled. OnPageActivated rereads that record each
 * time the page is shown. A change to ProxyPort or DomainSiteEnabled raises notifications for
 * every value built from the base URL, so bound views rebuild them. All copy commands share one
 * helper that writes to the main window's clipboard and logs failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiGatewayEndpointsViewModel : ViewModelBase
    {
        /// <summary>
        /// Inserted literally into both snippets as a placeholder the user must replace, so the
        /// copied text never carries a real key.
        /// </summary>
        private const string SetupApiKey = "<YOUR_API_KEY>";
        private const string GatewayDomain = "gateway.example";

        private int _proxyPort = 11580;
        private bool _domainSiteEnabled;

        /// <summary>Host view hooks this so quick links can jump to Keys (API key management slot).</summary>
        public Action<AiGatewaySubPage>? NavigateRequest { get; set; }

        public int ProxyPort
        {
            get => _proxyPort;
            set
            {
                // SetProperty returns false when the value is unchanged, so the derived URLs are
                // only re-announced on a real change.
                if (SetProperty(ref _proxyPort, value))
                    RaiseViewUrls();
            }
        }

        [ObservableProperty]
        private int _adminPort = 11581;

        public bool DomainSiteEnabled
        {
            get => _domainSiteEnabled;
            // Only RefreshDomainSiteEnabled assigns this, so the domain choice always comes from
            // the database record.
            private set
            {
                if (SetProperty(ref _domainSiteEnabled, value))
                    RaiseViewUrls();
            }
        }

        private void RefreshDomainSiteEnabled()
        {
            try
            {
                // Both the name and the domains string must match exactly, so a site with the
                // gateway name but other domains does not switch the URL.
                var site = DatabaseHelper.GetAllWebsites()
                    .FirstOrDefault(s =>
                        s.Name == SiteHelpers.AiGatewaySiteName &&
                        s.Domains == SiteHelpers.AiGatewaySiteDomains);
                // A missing site and a disabled site both give false, which selects the loopback
                // URL.
                DomainSiteEnabled = site?.IsEnabled == true;
            }
            catch (Exception ex)
            {
                DebugLog.Log(SiteHelpers.DomainSiteReadFailedPrefix + ex.Message, SiteHelpers.AiGatewaySrc, SiteHelpers.AiGatewayCatError);
                // On a read error the page falls back to the loopback URL instead of keeping the
                // previous choice.
                DomainSiteEnabled = false;
            }
        }

        /// <summary>
        /// These are computed properties with no backing fields, so their change must be raised by
        /// hand. Any new property built from BaseProxyUrl has to be added here or the view will
        /// keep showing the old URL.
        /// </summary>
        private void RaiseViewUrls()
        {
            OnPropertyChanged(nameof(BaseProxyUrl));
            OnPropertyChanged(nameof(LocalBaseUrl));
            OnPropertyChanged(nameof(EndpointRows));
            OnPropertyChanged(nameof(ClaudeCodeEnvSnippet));
            OnPropertyChanged(nameof(CodexEnvSnippet));
        }

        public string LocalBaseUrl => $"http://127.0.0.1:{ProxyPort}";

        public string DomainBaseUrl => $"http://{GatewayDomain}";

        /// <summary>Domain when that site exists and is enabled; otherwise the loopback HTTP listener.</summary>
        public string BaseProxyUrl =>
            !DomainSiteEnabled ? LocalBaseUrl : DomainBaseUrl;

        /// <summary>
        /// A new list is built on every read, so each row's URL (BaseProxyUrl followed by the row's
        /// path) reflects the current base at the time it is raised.
        /// </summary>
        public List<AiGatewayEndpointRow> EndpointRows => new()
        {
            new AiGatewayEndpointRow(SiteHelpers.S.Anthropic, SiteHelpers.AiGatewayEpAnthropicMessages,
                SiteHelpers.S.VerbPost, BaseProxyUrl + SiteHelpers.AiGatewayEpAnthropicMessages),
            new AiGatewayEndpointRow(SiteHelpers.S.Anthropic, SiteHelpers.AiGatewayEpAnthropicCountTokens,
                SiteHelpers.S.VerbPost, BaseProxyUrl + SiteHelpers.AiGatewayEpAnthropicCountTokens),
            new AiGatewayEndpointRow(SiteHelpers.S.CountTokensBadge, SiteHelpers.AiGatewayEpAnthropicCountTh,
                SiteHelpers.S.VerbPost, BaseProxyUrl + SiteHelpers.AiGatewayEpAnthropicCountTh),
            new AiGatewayEndpointRow(SiteHelpers.S.Anthropic, SiteHelpers.AiGatewayEpCapabilities,
                SiteHelpers.S.VerbGet, BaseProxyUrl + SiteHelpers.AiGatewayEpCapabilities),
            new AiGatewayEndpointRow(SiteHelpers.S.OpenAiBadge, SiteHelpers.AiGatewayEpOpenAiChat,
                SiteHelpers.S.VerbPostOpenAi, BaseProxyUrl + SiteHelpers.AiGatewayEpOpenAiChat),
            new AiGatewayEndpointRow(SiteHelpers.S.Anthropic, SiteHelpers.AiGatewayEpResponses,
                SiteHelpers.S.VerbPost, BaseProxyUrl + SiteHelpers.AiGatewayEpResponses),
            new AiGatewayEndpointRow(SiteHelpers.S.Anthropic, SiteHelpers.AiGatewayEpOpenAiResponses,
                SiteHelpers.S.VerbGet, BaseProxyUrl + SiteHelpers.AiGatewayEpOpenAiResponses),
            new AiGatewayEndpointRow(SiteHelpers.S.CountTokensBadge, SiteHelpers.AiGatewayEpBaseStatus,
                SiteHelpers.S.VerbGetStatus, BaseProxyUrl + SiteHelpers.AiGatewayEpBaseStatus)
        };

        public string ClaudeCodeEnvSnippet =>
            $"""
            {SiteHelpers.AiGatewaySnippetClaudeFirstLine}
            {SiteHelpers.AiGatewaySnippetClaudeMid}{BaseProxyUrl}{SiteHelpers.AiGatewaySnippetClaudeApiKey}{SetupApiKey}{SiteHelpers.AiGatewaySnippetShellQuote}
            """;

        /// <summary>
        /// Unlike the Claude snippet, which uses the bare base URL, this one appends /v1 to it.
        /// </summary>
        public string CodexEnvSnippet =>
            $"""
            {SiteHelpers.AiGatewaySnippetCodexFirstLine}
            {SiteHelpers.AiGatewaySnippetCodexMid}{BaseProxyUrl}/v1"
            {SiteHelpers.AiGatewaySnippetCodexApiKey}{SetupApiKey}{SiteHelpers.AiGatewaySnippetShellQuote}
            """;

        [RelayCommand]
        private void GoToKeys()
        {
            NavigateRequest?.Invoke(AiGatewaySubPage.Keys);
        }

        [RelayCommand]
        private async Task CopyEndpoint(string? path)
        {
            await CopyTextAsync(path);
        }

        [RelayCommand]
        private async Task CopyClaudeCodeEnv() => await CopyTextAsync(ClaudeCodeEnvSnippet);

        [RelayCommand]
        private async Task CopyCodexEnv() => await CopyTextAsync(CodexEnvSnippet);

        private static async Task CopyTextAsync(string? text)
        {
            // Null or empty text returns without touching the clipboard.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            try
            {
                var appLifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                // The clipboard is only reached through a desktop lifetime's main window. Under
                // any other lifetime, or with no main window, the copy silently does nothing.
                var clipboard = appLifetime?.MainWindow is { } mw ? TopLevel.GetTopLevel(mw)?.Clipboard : null;
                if (clipboard != null)
                {
                    await clipboard.SetTextAsync(text);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the copy commands do not fault.
                DebugLog.Log(SiteHelpers.ClipboardSetFailedPrefix + ex.Message, SiteHelpers.AiGatewayClipboardSrc, SiteHelpers.AiGatewayCatError);
            }
        }

        public override void OnPageActivated()
        {
            base.OnPageActivated();
            // Rereading after the base call means a site enabled or disabled elsewhere is picked
            // up whenever this page is shown.
            RefreshDomainSiteEnabled();
        }
    }
}
