using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels.AiGatewayItems;
using Xunit;
using static VelraNo.Tests.AiGatewayTests;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

[Collection("App")]
public class AiGatewayChannelsTests
{
    /// <summary>The page as the hub makes it, opened on the gateway, and its add wizard filled for the echo upstream.</summary>
    private static async Task<AiGatewayChannelsViewModel> PageWithDraftAsync(string baseUrl, string name, AiGatewayChannelsViewModel? page = null)
    {
        var vm = page ?? new VelraNo.ViewModels.AiGatewayViewModel().ChannelsVM;
        vm.OnPageActivated();
        await Until(() => !vm.IsLoading);
        await vm.StartAddingChannelCommand.ExecuteAsync(null);
        vm.SelectProviderCommand.Execute(vm.LocalProviders.Single(p => p.Provider.Id == "ollama"));
        vm.NewChannelName = name;
        vm.NewChannelBaseUrl = baseUrl;
        vm.GoCloudWizardStepCommand.Execute(null);
        return vm;
    }

    /// <summary>Runs a command whose confirmation dialogs (and any earlier test left standing) are answered yes.</summary>
    private static async Task Confirming(Task command)
    {
        var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
        desktop.MainWindow!.Show();
        for (var i = 0; i < 200 && !command.IsCompleted; i++)
        {
            desktop.MainWindow!.OwnedWindows.OfType<CommonDialog>().ToList().ForEach(d => d.Close(true));
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(50);
        }
        await command.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>A channel added from the hub's Channels page goes on to the Clients page's setup with that channel chosen; the client's Connect ends on the receipt, Done closes the workflow.</summary>
    [AvaloniaFact]
    public async Task A_new_channel_opens_the_client_setup_with_it_chosen_and_ends_on_its_receipt()
    {
        var savedHome = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("velrano-home").FullName);
        try
        {
            await ClientWorkflowAsync();
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", savedHome);
        }
    }

    private static async Task ClientWorkflowAsync()
    {
        await WithGateway("1.5.0", async (_, upstream) =>
        {
            SignIn(true);
            var first = await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            await AiGatewayAdminClient.TestSavedChannelAsync(first.Id, AiGatewayWriteGate.CaptureLease());
            var hub = new VelraNo.ViewModels.AiGatewayViewModel();
            var vm = await PageWithDraftAsync(upstream, "second", hub.ChannelsVM);
            await Confirming(vm.SaveNewChannelCommand.ExecuteAsync(null));
            Assert.Null(vm.ErrorMessage);
            var created = (await AiGatewayAdminClient.GetChannelsAsync()).Single(c => c.Name == "second");
            await Until(() => hub.ClientsVM.SetupRouteChannels.Any(r => r.IsSelected && r.Id == created.Id));
            Assert.True(vm.IsDestinationApplyStep && hub.ClientsVM.IsSettingUpClient);
            // the tested channel reads as active in the setup's route rows
            Assert.Equal(LanguageManager.GetTranslatedText("ai.routing.channel.status.active"),
                hub.ClientsVM.SetupRouteChannels.Single(r => r.Id == first.Id).StatusText);
            await hub.ClientsVM.ConfirmSetupClientCommand.ExecuteAsync(null);
            Assert.True(vm.IsWorkflowReceiptStep);
            vm.FinishApplyStepToCodeCommand.Execute(null);
            Assert.False(vm.IsAddingChannel);

            // the setup's own Cancel on a next channel's destination step leaves the workflow
            vm = await PageWithDraftAsync(upstream, "third", vm);
            await Confirming(vm.SaveNewChannelCommand.ExecuteAsync(null));
            await Until(() => vm.IsDestinationApplyStep && hub.ClientsVM.IsSettingUpClient);
            hub.ClientsVM.CancelSetupClientCommand.Execute(null);
            Assert.False(vm.IsAddingChannel);
        });
    }

    /// <summary>
    /// Add (models discovered from the upstream, connection tested) → listed; row test → healthy; edit weight and
    /// priority → saved; delete (confirmed) → gone.
    /// </summary>
    [AvaloniaFact]
    public async Task Channels_page_adds_tests_edits_and_deletes_a_channel()
    {
        await WithGateway("1.5.0", async (_, upstream) =>
        {
            SignIn(true);
            var vm = await PageWithDraftAsync(upstream, "echo");
            await vm.DiscoverModelsCommand.ExecuteAsync(null);
            Assert.Equal("echo-1", Assert.Single(vm.DiscoveredModels).Name);
            await vm.TestChannelCommand.ExecuteAsync(null);
            Assert.True(vm.TestResult!.Success);
            Assert.True(vm.NextEnabled);
            await Confirming(vm.SaveNewChannelCommand.ExecuteAsync(null));
            Assert.Null(vm.ErrorMessage);
            await Until(() => vm.Channels.Count == 1);
            var row = vm.Channels[0];
            Assert.Equal("echo", row.Name);

            await vm.TestSavedChannelRowCommand.ExecuteAsync(row);
            Assert.True(row.RowTestSucceeded);
            Assert.Equal(LanguageManager.GetTranslatedText("ai-gateway-channels-status-healthy"), row.LocalizedHealthStatus);

            vm.OpenEditChannelCommand.Execute(row);
            vm.EditWeight = 5;
            vm.EditPriority = 2;
            await Confirming(vm.SaveChannelEditCommand.ExecuteAsync(null));
            Assert.Null(vm.ErrorMessage);
            var saved = Assert.Single(await AiGatewayAdminClient.GetChannelsAsync());
            Assert.Equal((5, 2), (saved.Weight, saved.Priority));

            await Confirming(vm.DeleteChannelCommand.ExecuteAsync(saved.Id));
            Assert.Empty(await AiGatewayAdminClient.GetChannelsAsync());
            Assert.Empty(vm.Channels);
        });
    }

    /// <summary>
    /// The wizard's rules: a base URL the gateway can't verify is refused with the page's message and nothing is
    /// made; a name already taken keeps Next off; a request quota set in the editor holds the proxy after one request.
    /// </summary>
    [AvaloniaFact]
    public async Task Channels_page_refuses_a_bad_url_and_a_taken_name_and_applies_a_quota()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            SignIn(true);
            var vm = await PageWithDraftAsync("not a url", "echo");
            await Confirming(vm.SaveNewChannelCommand.ExecuteAsync(null));
            Assert.Contains("could not be verified", vm.ErrorMessage);
            Assert.Empty(await AiGatewayAdminClient.GetChannelsAsync());

            var made = await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            vm = await PageWithDraftAsync(upstream, "local");
            Assert.True(vm.NewChannelNameIsDuplicate);
            Assert.False(vm.NextEnabled);

            vm.OpenEditChannelCommand.Execute(vm.Channels.Single());
            vm.EditQuotaType = AiChannelQuotaType.Requests;
            vm.EditQuotaLimitUsd = 1;
            await Confirming(vm.SaveChannelEditCommand.ExecuteAsync(null));
            Assert.Null(vm.ErrorMessage);
            Assert.Equal(1, Assert.Single(await AiGatewayAdminClient.GetChannelsAsync()).QuotaLimit);
            var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            async Task<HttpStatusCode> Send()
            {
                var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{proxy}/v1/chat/completions")
                {
                    Content = new StringContent("""{"model":"echo-1","messages":[{"role":"user","content":"hi"}]}""", Encoding.UTF8, "application/json"),
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key.Token);
                return (await new HttpClient().SendAsync(request)).StatusCode;
            }
            Assert.Equal(HttpStatusCode.OK, await Send());
            Assert.NotEqual(HttpStatusCode.OK, await Send());
        });
    }

    /// <summary>On the free plan a fourth channel is refused before anything is written, with the upgrade prompt.</summary>
    [AvaloniaFact]
    public async Task Channels_page_refuses_a_fourth_channel_on_the_free_plan_with_the_upgrade_prompt()
    {
        await WithGateway("1.5.0", async (_, upstream) =>
        {
            SignIn(true);
            SubscriptionModel.Instance.Plan = "free";
            foreach (var name in new[] { "one", "two", "three" })
            {
                var request = Channel(upstream);
                request.Name = name;
                await AiGatewayAdminClient.CreateChannelAsync(request, AiGatewayWriteGate.CaptureLease());
            }
            var vm = await PageWithDraftAsync(upstream, "four");
            await Until(() => vm.Channels.Count == 3);
            AiGatewayWriteGateMessage? prompt = null;
            var recipient = new object();
            WeakReferenceMessenger.Default.Register<AiGatewayWriteGateMessage>(recipient, (_, m) => prompt = m);
            await Confirming(vm.SaveNewChannelCommand.ExecuteAsync(null));
            WeakReferenceMessenger.Default.Unregister<AiGatewayWriteGateMessage>(recipient);
            Assert.IsType<VelraNo.Views.UpgradePromptView>(prompt!.View);
            Assert.Equal(AiGatewayGatePrompt.Text(AiGatewayWriteBlockReason.QuotaReached), vm.ErrorMessage);
            Assert.Equal(3, (await AiGatewayAdminClient.GetChannelsAsync()).Count);
        });
    }

    /// <summary>A channel that only a (removed) subscription listed is an inactive projection card, not an account card.</summary>
    [Fact]
    public void A_channel_whose_subscription_accounts_are_gone_is_built_as_an_inactive_projection()
    {
        var item = Assert.Single(AiGatewayCardEntryAssembler.Build(
            [new AiChannel { Id = "c1", Name = "sub", ChannelType = "openai", BaseUrl = "http://127.0.0.1:1" }],
            [], ["c1"], [], null!, null!));
        Assert.Equal(AiGatewayCardEntryKind.InactiveProjectionChannel, item.EntryKind);
        Assert.False(item.IsAccountEntry);
    }
}
