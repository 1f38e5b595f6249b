using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels.AiGatewayItems;
using VelraNo.Views.AiGatewayItems;
using Xunit;
using static VelraNo.Tests.AiGatewayTests;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>The Keys page with its sheets against the gateway stand-in, and the Channels page's project key workflow.</summary>
[Collection("App")]
public class AiGatewayKeysPageTests
{
    /// <summary>The workflow's receipt: the key's Copy puts the key on the clipboard, the address's Copy the address.</summary>
    [AvaloniaFact]
    public async Task Receipt_view_copies_the_key_and_the_address()
    {
        var receipt = new AiGatewayKeyReceipt { Name = "app", Plaintext = "sk-receipt", GatewayAddress = "http://127.0.0.1:11580" };
        var window = new Window { Content = new AiGatewayKeyReceiptView { DataContext = receipt } };
        window.Show();
        try
        {
            var buttons = window.GetLogicalDescendants().OfType<Button>().ToList();
            var clipboard = window.Clipboard!;
            foreach (var (button, copied) in new[] { ("Copy", receipt.Plaintext), ("Copy address", receipt.GatewayAddress) })
            {
                await clipboard.ClearAsync();
                buttons.Single(b => (string?)b.Content == button).RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
                string? text = null;
                await Until(() => (text = clipboard.GetTextAsync().Result) is { Length: > 0 });
                Assert.Equal(copied, text);
            }
        }
        finally
        {
            window.Close();
        }
    }

    /// <summary>
    /// Add key opens the key sheet, Save shows the receipt sheet with the key; Edit opens the sheet on the key and its
    /// limits and expiry are saved and read back; a row's Copy puts the key on the clipboard.
    /// </summary>
    [AvaloniaFact]
    public async Task Keys_page_sheets_create_a_key_save_its_limits_and_copy_it()
    {
        await WithGateway("1.5.0", async (_, upstream) =>
        {
            SignIn(true);
            await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            var vm = new AiGatewayKeysViewModel();
            var window = new Window { Content = new AiGatewayKeysView { DataContext = vm } };
            window.Show();
            try
            {
                vm.OnPageActivated();
                vm.BeginAddKey();
                await Until(() => vm.HasChannels && window.OwnedWindows.OfType<AiGatewayProjectKeySheetWindow>().Any());
                vm.NewKeyName = "app";
                vm.NewKeyRpm = "60";
                await vm.SaveKeyCommand.ExecuteAsync(null);
                await Until(() => window.OwnedWindows.OfType<AiGatewayKeyReceiptSheetWindow>().Any());
                var made = Assert.Single(await AiGatewayAdminClient.GetKeysAsync());
                var plaintext = (await AiGatewayAdminClient.GetKeyPlaintextAsync(made.Id))!.Token;
                var receipt = window.OwnedWindows.OfType<AiGatewayKeyReceiptSheetWindow>().Single();
                Assert.Equal(plaintext, ((AiGatewayKeyReceipt)receipt.DataContext!).Plaintext);
                receipt.Close();
                await Until(() => vm.NewKeyReceipt is null);

                vm.SelectKeyCommand.Execute(Assert.Single(vm.Keys));
                await Until(() => vm.HasChannels && window.OwnedWindows.OfType<AiGatewayProjectKeySheetWindow>().Any());
                Assert.Equal("60", vm.NewKeyRpm);
                vm.NewKeyTpd = "5000";
                vm.NeverExpires = false;
                vm.ExpiryDate = new DateTime(2030, 1, 2);
                await vm.SaveKeyCommand.ExecuteAsync(null);
                Assert.Null(vm.ErrorMessage);
                await Until(() => !window.OwnedWindows.Any());
                var saved = Assert.Single(await AiGatewayAdminClient.GetKeysAsync());
                Assert.Equal((60, 5000), (saved.RequestsPerMinute, saved.TokensPerDay));
                Assert.Equal(new DateTime(2030, 1, 2), DateTimeOffset.Parse(saved.ExpiresAt!).LocalDateTime);
                Assert.Equal(5000u, Assert.Single(vm.Keys).TokensPerDay);

                await vm.CopyKeyCommand.ExecuteAsync(vm.Keys.Single());
                var main = ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
                Assert.Equal(plaintext, await TopLevel.GetTopLevel(main)!.Clipboard!.GetTextAsync());
            }
            finally
            {
                window.Close();
            }
        });
    }

    /// <summary>
    /// The channel wizard's project destination: a draft begun for the new channel routes through it, and the workflow
    /// saves a key named after the channel's address, restricted to that channel, with its receipt.
    /// </summary>
    [AvaloniaFact]
    public async Task Channel_workflow_makes_a_project_key_through_the_new_channel()
    {
        await WithGateway("1.5.0", async (_, upstream) =>
        {
            SignIn(true);
            await AiGatewayAdminClient.CreateChannelAsync(Channel(upstream), AiGatewayWriteGate.CaptureLease());
            var second = Channel(upstream);
            second.Name = "second";
            var created = await AiGatewayAdminClient.CreateChannelAsync(second, AiGatewayWriteGate.CaptureLease());
            var vm = new AiGatewayKeysViewModel();
            vm.BeginDraft(created.Id);
            await Until(() => vm.IsAddingKey && vm.HasChannels);
            Assert.Equal([created.Id], AiGatewayKeysViewModel.SelectedChipIds(vm.AvailableChannelChips));

            await vm.ApplyProjectWorkflowAfterChannelCreationAsync(created.Id, upstream);
            Assert.Null(vm.ErrorMessage);
            var key = Assert.Single(await AiGatewayAdminClient.GetKeysAsync());
            Assert.Equal("127.0.0.1", key.Name);
            Assert.Equal([created.Id], key.AllowedChannels);
            Assert.Equal((await AiGatewayAdminClient.GetKeyPlaintextAsync(key.Id))!.Token, vm.NewKeyReceipt!.Plaintext);
        });
    }
}
