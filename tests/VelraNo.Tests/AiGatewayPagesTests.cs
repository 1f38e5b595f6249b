using System.Net.Http.Headers;
using System.Text;
using Avalonia.Headless.XUnit;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.ViewModels.AiGatewayItems;
using Xunit;
using static VelraNo.Tests.AiGatewayTests;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The AI Gateway hub's pages against the gateway stand-in (in-process), through their view models.</summary>
[Collection("App")]
public class AiGatewayPagesTests
{
    /// <summary>Routing page: a model mapping saved there shows in the preview; a rule saved there on the first
    /// channel sends the next proxied request to the second one.</summary>
    [AvaloniaFact]
    public async Task A_mapping_and_a_rule_saved_on_the_routing_page_change_where_requests_go()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            SignIn(true);
            var first = Channel(upstream);
            first.Name = "first";
            first.Priority = 20;
            var second = Channel(upstream);
            second.Name = "second";
            await AiGatewayAdminClient.CreateChannelAsync(first, AiGatewayWriteGate.CaptureLease());
            var secondId = (await AiGatewayAdminClient.CreateChannelAsync(second, AiGatewayWriteGate.CaptureLease())).Id;
            var key = await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            async Task<string> SendAsync()
            {
                var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:{proxy}/v1/chat/completions")
                {
                    Content = new StringContent("""{"model":"echo-1","messages":[{"role":"user","content":"hi"}]}""", Encoding.UTF8, "application/json"),
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key.Token);
                (await new HttpClient().SendAsync(request)).EnsureSuccessStatusCode();
                return (await AiGatewayAdminClient.GetRequestsAsync(new AiRequestQuery())).Items[0].FinalChannelName;
            }

            var page = new AiGatewayViewModel();
            page.NavigateTo(AiGatewaySubPage.RoutingStrategy);
            page.OnPageActivated();
            var routing = page.RoutingStrategyVM;
            await Until(() => routing.ChannelOptions.Count == 2 && !routing.IsLoading);

            routing.PreviewSourceModel = "gpt-4o";
            await routing.PreviewMappingCommand.ExecuteAsync(null);
            Assert.True(routing.HasPreviewNoMatch);
            routing.OpenAddMappingCommand.Execute(null);
            routing.MappingSourceModelPattern = "gpt-4*";
            routing.MappingTargetModel = "echo-1";
            // the scope values are hidden strings (placeholders): every scope asks for a key and a client
            routing.MappingTokenId = key.Id;
            routing.MappingClientKind = "codex";
            await routing.SaveMappingCommand.ExecuteAsync(null);
            Assert.False(routing.IsMappingEditorOpen);
            Assert.Contains(routing.Rows, r => r.IsModelMapping && r.TargetModel == "echo-1");
            await routing.PreviewMappingCommand.ExecuteAsync(null);
            Assert.Equal("echo-1", routing.PreviewMapping!.TargetModel);

            Assert.Equal("first", await SendAsync());
            routing.OpenAddRuleCommand.Execute(null);
            routing.SelectedRuleSourceChannel = routing.ChannelOptions.Single(o => o.DisplayName == "first");
            routing.SelectedRuleTargetChannel = routing.ChannelOptions.Single(o => o.Value == secondId);
            // condition and action types are placeholders too: the form asks for a cost threshold and a target model
            routing.RuleCostThresholdUsd = "0";
            routing.RuleTargetModel = "echo-1";
            await routing.SaveRuleCommand.ExecuteAsync(null);
            Assert.False(routing.IsRuleEditorOpen);
            Assert.Contains(routing.Rows, r => r.IsRoutingRule && r.TargetChannelId == secondId);
            Assert.Equal("second", await SendAsync());

            // the key's mapping sheet: Edit opens a mapping with its own values, and Save keeps its target
            await AiGatewayAdminClient.CreateModelMappingAsync(new CreateModelMappingRequest { ScopeType = "token", TokenId = key.Id, SourceProtocol = "openai_chat", SourceModelPattern = "gpt-5*", TargetProtocol = "openai_chat", TargetModel = "echo-2", Priority = 5, Enabled = true }, AiGatewayWriteGate.CaptureLease());
            var sheet = new AiGatewayModelMappingSheetViewModel(key.Id);
            await sheet.LoadAsync();
            await sheet.EditAsync(sheet.Rows.Single(r => r.SourceModelPattern == "gpt-5*"));
            Assert.Equal(("gpt-5*", "echo-2", 5), (sheet.Editor!.SourceModelPattern, sheet.Editor.TargetModel, sheet.Editor.Priority));
            await sheet.SaveEditorCommand.ExecuteAsync(null);
            Assert.Null(sheet.ErrorMessage);
            Assert.Equal("echo-2", (await AiGatewayAdminClient.GetModelMappingsAsync()).Single(m => m.SourceModelPattern == "gpt-5*").TargetModel);
        });
    }

    /// <summary>Route plans, shown on the routing page: a failover plan over both channels for a key, saved from its
    /// editor, is listed with its chain and key and stored by the gateway.</summary>
    [AvaloniaFact]
    public async Task A_route_plan_saved_from_its_editor_is_listed_and_stored()
    {
        await WithGateway("1.5.0", async (proxy, upstream) =>
        {
            SignIn(true);
            foreach (var name in new[] { "first", "second" })
            {
                var channel = Channel(upstream);
                channel.Name = name;
                await AiGatewayAdminClient.CreateChannelAsync(channel, AiGatewayWriteGate.CaptureLease());
            }
            await AiGatewayAdminClient.CreateTokenAsync(new CreateTokenRequest { Name = "cli" }, AiGatewayWriteGate.CaptureLease());
            var page = new AiGatewayViewModel();
            page.NavigateTo(AiGatewaySubPage.RoutingStrategy);
            page.OnPageActivated();
            var plans = page.RoutePlansVM;
            await Until(() => !plans.IsLoading);

            plans.OpenNewPlanCommand.Execute(null);
            Assert.True(plans.IsEditorOpen);
            plans.EditorName = "pair";
            plans.ModeFailover = true;
            foreach (var channel in plans.EditorChannels) channel.IsSelected = true;
            plans.EditorTargets.Single().IsSelected = true;
            Assert.True(plans.CanSaveEditor);
            await plans.SaveEditorCommand.ExecuteAsync(null);
            Assert.False(plans.IsEditorOpen);
            var listed = Assert.Single(plans.Plans);
            Assert.Equal(2, listed.ChannelNames.Count);
            Assert.Equal("cli", Assert.Single(listed.TargetRows).Name);
            Assert.Equal("failover", Assert.Single(await AiGatewayAdminClient.GetRoutePlansAsync()).Mode);
        });
    }
}
