using Avalonia.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels.AiGatewayItems;
using Xunit;
using static VelraNo.Services.AiGatewayConnectService;
using static VelraNo.Tests.AiGatewayTests;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>AI gateway clients under a temp HOME against the gateway stand-in: connecting a client writes its config
/// with a key made for it, disconnecting puts the user's file back; the refusals leave the file as it was.</summary>
[Collection("App")]
public class AiGatewayClientsKeysTests
{
    private static async Task InHome(Func<string, Task> job)
    {
        var home = Directory.CreateTempSubdirectory("velrano-home").FullName;
        var saved = new[] { "HOME", "XDG_CONFIG_HOME", "XDG_DATA_HOME" }.ToDictionary(v => v, Environment.GetEnvironmentVariable);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        try { await job(home); }
        finally
        {
            foreach (var (name, value) in saved) Environment.SetEnvironmentVariable(name, value);
            Directory.Delete(home, true);
        }
    }

    private static SetupKeyChoice NewKey(string name) => new SetupKeyChoice.CreateNew(name, "", Array.Empty<string>());

    [AvaloniaFact]
    public async Task Each_client_connects_to_the_gateway_with_its_own_key_and_gets_its_file_back_at_disconnect()
    {
        await InHome(home => WithGateway("1.5.0", async (_, _) =>
        {
            SignIn(true);
            Directory.CreateDirectory(Path.Combine(home, ".local", "share")); // Crush's folder (its names are hidden strings: "?")
            var service = new AiGatewayConnectService();
            var none = new SetupModelChoice.None();
            var kinds = new (string Name, string Path, string Original, string Url, Func<SetupKeyChoice, Task<AiClientActionResult>> Connect, Func<Task<AiClientDisconnectResult>> Disconnect)[]
            {
                ("claude", service.ClaudeConfigPath, "{\"theme\":\"dark\"}", GatewayBaseUrl, k => service.ConnectClaudeCodeAsync(k, none), service.DisconnectClaudeCodeAsync),
                ("codex", service.CodexConfigPath, "model = \"o3\"\n", CodexBaseUrl, k => service.ConnectCodexAsync(k, none), service.DisconnectCodexAsync),
                ("qwen", service.QwenConfigPath, "FOO=1\n", "", k => service.ConnectQwenAsync(k, none), service.DisconnectQwenAsync),
                ("kimi", service.KimiConfigPath, "{\"default_model\":\"k2\"}", KimiBaseUrl, k => service.ConnectKimiAsync(k, none), service.DisconnectKimiAsync),
                ("codebuddy", service.CodeBuddyConfigPath, "{\"models\":[]}", CodeBuddyUrl, k => service.ConnectCodeBuddyAsync(k, none), service.DisconnectCodeBuddyAsync),
                ("opencode", service.OpencodeConfigPath, "{\"theme\":\"x\"}", OpencodeBaseUrl, k => service.ConnectOpencodeAsync(k, none), service.DisconnectOpencodeAsync),
                ("crush", service.CrushConfigPath, "{}", CrushBaseUrl, k => service.ConnectCrushAsync(k, none), service.DisconnectCrushAsync),
            };
            foreach (var kind in kinds)
            {
                Assert.StartsWith(home, kind.Path);
                Directory.CreateDirectory(Path.GetDirectoryName(kind.Path)!);
                File.WriteAllText(kind.Path, kind.Original);

                var connected = await kind.Connect(NewKey("client/" + kind.Name));
                Assert.True(connected.Success, kind.Name + ": " + connected.Detail);
                var key = (await AiGatewayAdminClient.GetKeysAsync()).Single(t => t.Id == connected.TokenId);
                var plaintext = (await AiGatewayAdminClient.GetKeyPlaintextAsync(key.Id))!.Token;
                var written = File.ReadAllText(kind.Path);
                Assert.Contains(plaintext, written);
                Assert.Contains(kind.Url, written);

                var disconnected = await kind.Disconnect();
                Assert.True(disconnected.Success && disconnected.Removed, kind.Name + ": " + disconnected.Detail);
                Assert.Equal(kind.Original, File.ReadAllText(kind.Path));
            }
            Assert.Equal(ClientEffectiveStatus.NotConnected, service.DetectClaudeCode());

            // a reconnect with a chosen key keeps the user's first file for the disconnect
            var chosen = await AiGatewayAdminClient.CreateKeyAsync(new CreateTokenRequest { Name = "mine" }, AiGatewayWriteGate.CaptureLease());
            await service.ConnectClaudeCodeAsync(NewKey("client/claude"), none);
            var again = await service.ConnectClaudeCodeAsync(new SetupKeyChoice.Existing(chosen.Id, "", "mine"), none);
            Assert.True(again.Success && !again.KeyCreated);
            Assert.Equal(chosen.Token, service.CurrentClaudeApiKey());
            Assert.Equal(ClientEffectiveStatus.ConnectedOurs, service.DetectClaudeCode());
            await service.DisconnectClaudeCodeAsync();
            Assert.Equal(kinds[0].Original, File.ReadAllText(service.ClaudeConfigPath));
        }));
    }

    [AvaloniaFact]
    public async Task A_connect_is_refused_with_the_file_unchanged_when_the_gateway_is_down_or_the_file_is_not_json()
    {
        await InHome(home => WithGateway("1.5.0", async (_, _) =>
        {
            SignIn(true);
            var service = new AiGatewayConnectService();
            Directory.CreateDirectory(Path.GetDirectoryName(service.ClaudeConfigPath)!);
            File.WriteAllText(service.ClaudeConfigPath, "{ not json");

            // the key made for it is deleted again
            var broken = await service.ConnectClaudeCodeAsync(NewKey("client/claude"), new SetupModelChoice.None());
            Assert.False(broken.Success);
            Assert.Equal("{ not json", File.ReadAllText(service.ClaudeConfigPath));
            Assert.Empty(await AiGatewayAdminClient.GetKeysAsync());

            File.WriteAllText(service.ClaudeConfigPath, "{}");
            PointClientAt(FreePort());
            var down = await service.ConnectClaudeCodeAsync(NewKey("client/claude"), new SetupModelChoice.None());
            Assert.False(down.Success);
            Assert.Equal("{}", File.ReadAllText(service.ClaudeConfigPath));
        }));
    }

    /// <summary>
    /// The Keys page on the free plan: a key made from the page comes back with its plaintext and is listed; with three
    /// keys the next one is refused with the upgrade prompt; a key revoked (confirmed) reads as revoked.
    /// </summary>
    [AvaloniaFact]
    public async Task Keys_page_creates_lists_and_revokes_keys_and_refuses_a_fourth_on_the_free_plan()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
            desktop.MainWindow!.Show();
            SignIn(true);
            SubscriptionModel.Instance.Plan = "free";
            await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            var vm = new AiGatewayKeysViewModel();
            vm.OnPageActivated();
            await Until(() => !vm.IsLoading);
            Assert.Empty(vm.Keys);

            await vm.BeginAddKeyCommand.ExecuteAsync(null);
            vm.NewKeyName = "cli";
            await vm.SaveKeyCommand.ExecuteAsync(null);
            Assert.Null(vm.ErrorMessage);
            var made = Assert.Single(await AiGatewayAdminClient.GetKeysAsync());
            Assert.Equal((await AiGatewayAdminClient.GetKeyPlaintextAsync(made.Id))!.Token, vm.NewKeyReceipt!.Plaintext);
            Assert.Equal("cli", Assert.Single(vm.Keys).Name);
            // the list shows each key's recorded requests: the row tells its view when the count arrives
            await AiGatewayStatisticsTests.SendAsync(proxy, vm.NewKeyReceipt.Plaintext!, "echo-1");
            var shown = new List<string?>();
            vm.Keys.CollectionChanged += (_, e) =>
            {
                foreach (AiGatewayTokenItem row in e.NewItems ?? Array.Empty<AiGatewayTokenItem>())
                    row.PropertyChanged += (_, p) => { if (p.PropertyName == nameof(AiGatewayTokenItem.RequestCountText)) shown.Add(row.RequestCountText); };
            };
            vm.OnPageActivated();
            await Until(() => shown.Count > 0);
            Assert.Contains("1", shown.Last());

            foreach (var name in new[] { "two", "three" })
                await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = name }, AiGatewayWriteGate.CaptureLease());
            AiGatewayWriteGateMessage? prompt = null;
            var recipient = new object();
            WeakReferenceMessenger.Default.Register<AiGatewayWriteGateMessage>(recipient, (_, m) => prompt = m);
            await vm.BeginAddKeyCommand.ExecuteAsync(null);
            vm.NewKeyName = "four";
            await vm.SaveKeyCommand.ExecuteAsync(null);
            WeakReferenceMessenger.Default.Unregister<AiGatewayWriteGateMessage>(recipient);
            Assert.IsType<VelraNo.Views.UpgradePromptView>(prompt!.View);
            Assert.Equal(AiGatewayGatePrompt.Text(AiGatewayWriteBlockReason.QuotaReached), vm.ErrorMessage);
            Assert.Equal(3, (await AiGatewayAdminClient.GetKeysAsync()).Count);

            // earlier tests' dialogs may still stand in the one-at-a-time dialog queue: answer each that shows until the
            // revoke's own confirmation has been answered
            var revoke = vm.RevokeKeyCommand.ExecuteAsync(made.Id);
            for (var i = 0; i < 200 && !revoke.IsCompleted; i++)
            {
                desktop.MainWindow!.OwnedWindows.OfType<CommonDialog>().ToList().ForEach(d => d.Close(true));
                Dispatcher.UIThread.RunJobs();
                await Task.Delay(50);
            }
            await revoke.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Null(vm.ErrorMessage);
            Assert.Equal("revoked", (await AiGatewayAdminClient.GetKeysAsync()).Single(k => k.Id == made.Id).Status);
            Assert.Equal(3, vm.Keys.Count);
            Assert.True(vm.Keys.Single(k => k.Id == made.Id).IsRevoked);
        });
    }

    /// <summary>The Keys editor refuses a limit that is not a whole number and a name that is taken; nothing is written.</summary>
    [AvaloniaFact]
    public async Task Keys_page_refuses_a_bad_limit_and_a_taken_name()
    {
        await WithGateway("1.5.0", async (_, upstream) =>
        {
            SignIn(true);
            await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            var vm = new AiGatewayKeysViewModel();
            await vm.BeginAddKeyCommand.ExecuteAsync(null);
            vm.NewKeyName = "other";
            vm.NewKeyRpm = "ten";
            await vm.SaveKeyCommand.ExecuteAsync(null);
            Assert.True(vm.HasNewKeyRpmError);

            vm.NewKeyRpm = "10";
            vm.NewKeyName = "CLI";
            await vm.SaveKeyCommand.ExecuteAsync(null);
            Assert.False(vm.HasNewKeyRpmError);
            Assert.Equal(LanguageManager.GetTranslatedText("AI_GATEWAY_KEYS_NAME_EXISTS"), vm.ErrorMessage);
            Assert.Equal("cli", Assert.Single(await AiGatewayAdminClient.GetKeysAsync()).Name);
        });
    }
}
