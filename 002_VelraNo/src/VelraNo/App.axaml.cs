/*
 * Handles fatal startup errors, the shutdown sequence and logins that arrive through a custom
 * protocol URL. A protocol URL goes from HandleVelraNoProtocolUrl through TryParseLoginProtocolUrl
 * to HandleProtocolLoginAsync. That method decrypts the token with RSA according to its state and
 * applies the session through ApplyLoginToken or LoginController.ExchangeToken, then acts on the
 * returned SessionApplyResult. On shutdown the bridge is disposed, all services are stopped and
 * their results are summarised before the lifetime ends with code 0. Fatal startup failures show a
 * dialog and then end the process with code 1.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Principal;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.Messaging;

using VelraNo.Utils;
using VelraNo.Services;
using VelraNo.ServiceProcessManager;
using VelraNo.ApiClient;
using VelraNo.ApiClient.Models;
using VelraNo.Helpers;
using System.Text.Json.Nodes;
using Avalonia.Controls.Shapes;

using VelraNo.Models;
using System.Web;

namespace VelraNo
{
    public partial class App : Avalonia.Application
    {
        /// <summary>
        /// Fire-and-forget, so callers cannot await it. The message and detail are joined by a
        /// newline, and the title falls back to "Startup Error" when the translation lookup returns
        /// null.
        /// </summary>
        private async void ShowErrorDialog(string message, string? detail)
        {
            await dialogService.ShowError(message + "\n" + detail, LanguageManager.GetTranslatedText("error.title") ?? "Startup Error", null);
        }

        private async Task StopAllServicesAndShutdownAsync(IClassicDesktopStyleApplicationLifetime desktop)
        {
            GlobalMessageService.ShowAsync("Stopping all services...", null);
            // The bridge is disposed before the services are stopped; the null-conditional call
            // skips this when no bridge was created.
            _bridge?.Dispose();
            var results = await ServiceManager.ManageAllServicesAsync("stop");

            // For example, five results with three successes and two failures take the mixed
            // branch and read "3 stopped, 2 failed: a, b".
            int succeededCount = results.Count(r => r.Success);
            int failedCount = results.Count(r => !r.Success);

            if (failedCount == 0)
            {
                GlobalMessageService.ShowAsync("All services stopped.", null);
            }
            else if (succeededCount == 0)
            {
                // Only the first three failed service names are listed, so a long failure list
                // still fits in one message.
                string failedNames = string.Join(", ", results.Where(r => !r.Success).Select(r => r.ServiceName).Take(3));
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("services.stop-all-failed") + " " + failedNames, TimeSpan.FromSeconds(10));
            }
            else
            {
                string failedNames = string.Join(", ", results.Where(r => !r.Success).Select(r => r.ServiceName).Take(3));
                GlobalMessageService.ShowAsync($"{succeededCount} {LanguageManager.GetTranslatedText("services.stopped")}, {failedCount} {LanguageManager.GetTranslatedText("services.failed")}: {failedNames}", TimeSpan.FromSeconds(10));
            }

            // The exit code is 0 even when some services failed to stop; failures only show up in
            // the message.
            desktop.Shutdown(0);
        }

        private async Task ShowInitializationFailureAndExit(Exception ex)
        {
            await dialogService.ShowError("Initialization failed: " + ex.Message + "\n\nThe application will now exit.", "Startup Error", null);
            // The dialog is awaited first, so the process exits only after the user has seen the
            // error.
            Environment.Exit(1);
        }

        private async Task ShowPermissionCheckFailureAndExit(Exception ex)
        {
            await dialogService.ShowError("Permission check failed: " + ex.Message + "\n\nThe application will now exit.", "Startup Error", null);
            Environment.Exit(1);
        }

        /// <summary>
        /// 尝试处理 JSON 格式的登录 token
        /// </summary>
        /// <param name="encryptedToken">加密的 JSON 字符串</param>
        /// <returns>内层 sessionToken 的结构化结果；空 token 或无法解析时返回 null。</returns>
        private static async Task<SessionApplyResult?> ApplyLoginToken(string? encryptedToken)
        {
            // A null or empty token returns null without any deserialisation.
            if (!String.IsNullOrEmpty(encryptedToken))
            {
                try
                {
                    // The decrypted text must be JSON for LoginItemModel; a missing or empty Token
                    // also ends in null.
                    var loginItem = System.Text.Json.JsonSerializer.Deserialize<LoginItemModel>(encryptedToken);

                    if (loginItem is not null && !String.IsNullOrEmpty(loginItem.Token))
                    {
                        var applyResult = await LoginController.ApplyAuthenticatedSessionAsync(loginItem.Token, true);
                        string logMessage = applyResult.Succeeded
                            ? "[App] Startup token verification succeeded."
                            : $"[App] Startup token verification did not apply: {applyResult.Outcome}.";
                        DebugLog.Log(logMessage, "[AUTH][STARTUP]");
                        // The result is returned whether or not it succeeded, so the caller can
                        // tell storage failures and stale results apart from other outcomes.
                        return applyResult;
                    }
                }
                catch (System.Text.Json.JsonException ex)
                {
                    // Only the exception type name is logged, never the token text. Exceptions
                    // other than JsonException are not caught here and reach the caller.
                    DebugLog.Log("[App] Deserializing Login Item JSON failed: " + ex.GetType().Name, "[AUTH][STARTUP]");
                }
            }

            return null;
        }

        /// <summary>
        /// 处理 velrano 协议 URL
        /// </summary>
        /// <param name="url">完整的协议 URL，格式: velrano://action?token=value&state=value</param>
        private async void HandleVelraNoProtocolUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
            {
                return;
            }

            // URLs that do not parse as a login request are ignored silently.
            if (!TryParseLoginProtocolUrl(url, out var state, out var token))
            {
                return;
            }

            try
            {
                await HandleProtocolLoginAsync(state, token);
            }
            catch (Exception ex)
            {
                // Any failure during protocol login is logged by type name and shown as a generic
                // SSO failure.
                DebugLog.Log("[App] Error handling protocol URL: " + ex.GetType().Name, "[AUTH][PROTOCOL]");
                try
                {
                    string title = LanguageManager.GetTranslatedText("login.sso-failed-title");
                    string message = LanguageManager.GetTranslatedText("login.sso-failed-message");
                    await dialogService.ShowError(message, title, null);
                }
                catch (Exception dialogEx)
                {
                    // A failure to show the dialog is caught too, so this async void method never
                    // lets an exception escape.
                    DebugLog.Log("[App] Failed to show the login failure dialog: " + dialogEx.GetType().Name + ".", "[AUTH][PROTOCOL]");
                }
            }
        }

        private async Task HandleProtocolLoginAsync(string state, string token)
        {
            SessionApplyResult? applyResult = null;

            // Only two states are handled. Any other state, or an empty token, leaves applyResult
            // null and ends in the generic failure branch.
            if (state == Constants.PROTOCOL_STATE_NEW_TOKEN && !String.IsNullOrEmpty(token))
            {
                DebugLog.Log("[App] Protocol login: applying the new token.", "[AUTH]");
                var rsa = new RSACryptor(AppSettings.Instance.PublicKey, AppSettings.Instance.PrivateKey);
                // "-" is replaced with "+" before decryption, and the decrypted JSON is then
                // applied as a login item.
                applyResult = await ApplyLoginToken(rsa.Decrypt(token.Replace("-", "+"), separate: '.'));
            }
            else if (state == Constants.PROTOCOL_STATE_EXCHANGE_TOKEN && !String.IsNullOrEmpty(token))
            {
                DebugLog.Log("[App] Protocol login: exchanging the token.", "[AUTH]");
                var rsa = new RSACryptor(AppSettings.Instance.PublicKey, AppSettings.Instance.PrivateKey);
                var decrypredString = rsa.Decrypt(token.Replace("-", "+"), separate: '.');
                if (!String.IsNullOrEmpty(decrypredString))
                {
                    // The decrypted JSON is read for a "code" string and an "expires_in" integer.
                    // If decryption returns empty text, applyResult stays null.
                    var node = JsonNode.Parse(decrypredString);
                    string exchangeCode = node["code"].GetValue<string>();
                    int expiresIn = node["expires_in"].GetValue<int>();
                    applyResult = await LoginController.ExchangeToken(exchangeCode, expiresIn);
                }
            }

            // The main window is brought forward before the outcome is handled, so any dialog
            // appears over it.
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow?.Activate();
            }

            if (applyResult is { Succeeded: true })
            {
                // The full login runs only after the session has been applied successfully.
                await LoginController.Login();
            }
            else if (applyResult is { Outcome: SessionApplyOutcome.StorageFailure })
            {
                DebugLog.Log("[App] Protocol login: the session could not be stored.", "[AUTH]");
                string title = LanguageManager.GetTranslatedText("login.sso-failed-title");
                string message = LanguageManager.GetTranslatedText("login.sso-storage-failed-message");
                await dialogService.ShowError(message, title, null);
            }
            else if (applyResult is { Outcome: SessionApplyOutcome.Stale })
            {
                // A stale result is only logged and no dialog is shown.
                DebugLog.Log("[App] Protocol login: stale session result ignored.", "[AUTH]");
            }
            else
            {
                string title = LanguageManager.GetTranslatedText("login.sso-failed-title");
                string message = LanguageManager.GetTranslatedText("login.sso-failed-message");
                await dialogService.ShowError(message, title, null);
                DebugLog.Log("[App] Protocol login did not apply a valid session.", "[AUTH]");
            }
        }
    }
}
