using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using VelraNo.Dialog;
using VelraNo.Services;
using VelraNo.ViewModels.AiGatewayItems;
using Xunit;
using static VelraNo.Tests.AiGatewayTests;

namespace VelraNo.Tests;

/// <summary>The Clients page's view model under a temp HOME against the gateway stand-in: the setup sheet's Connect
/// makes a key and points the client's file at the gateway; Disconnect (confirmed) puts the user's file back and removes the key made for it.</summary>
[Collection("App")]
public class AiGatewayClientsPageTests
{
    [AvaloniaFact]
    public async Task Setup_sheet_connects_Claude_Code_to_the_gateway_and_disconnect_restores_its_file()
    {
        var home = Directory.CreateTempSubdirectory("velrano-home").FullName;
        var savedHome = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            await WithGateway("1.5.0", async (proxy, upstream) =>
            {
                var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
                desktop.MainWindow!.Show();
                SignIn(true);
                var channel = await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
                var vm = new AiGatewayClientsViewModel();
                var claude = vm.Clients.Single(c => c.ClientKind == AiGatewayClientOrder.ClaudeCode);
                Directory.CreateDirectory(Path.GetDirectoryName(claude.ConfigPath)!);
                const string original = "{\"theme\":\"dark\"}";
                File.WriteAllText(claude.ConfigPath, original);

                await vm.SetupClientCommand.ExecuteAsync(claude);
                Assert.True(vm.IsSettingUpClient);
                Assert.Equal(channel.Id, Assert.Single(vm.SetupRouteChannels, r => r.IsSelected).Id);
                await vm.ConfirmSetupClientCommand.ExecuteAsync(null);
                Assert.Null(vm.SetupErrorMessage);
                Assert.False(vm.IsSettingUpClient);
                Assert.NotNull(vm.LastSetupReceipt);
                var key = Assert.Single(await AiGatewayAdminClient.GetKeysAsync());
                var written = File.ReadAllText(claude.ConfigPath);
                Assert.Contains(AiGatewayConnectService.GatewayBaseUrl, written);
                Assert.Contains((await AiGatewayAdminClient.GetKeyPlaintextAsync(key.Id))!.Token, written);
                Assert.True(claude.IsConnected);

                var disconnect = vm.DisconnectClientCommand.ExecuteAsync(claude);
                for (var i = 0; i < 200 && !disconnect.IsCompleted; i++)
                {
                    desktop.MainWindow!.OwnedWindows.OfType<CommonDialog>().ToList().ForEach(d => d.Close(true));
                    Dispatcher.UIThread.RunJobs();
                    await Task.Delay(50);
                }
                await disconnect.WaitAsync(TimeSpan.FromSeconds(30));
                Assert.Equal(original, File.ReadAllText(claude.ConfigPath));
                Assert.False(claude.IsConnected);
                Assert.DoesNotContain(await AiGatewayAdminClient.GetKeysAsync(), k => k.Id == key.Id);
            });
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", savedHome);
            Directory.Delete(home, true);
        }
    }
}
