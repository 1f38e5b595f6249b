using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Stubs;
using Xunit;
using static VelraNo.Tests.TestSupport;

namespace VelraNo.Tests;

/// <summary>Sign-in through the account API stand-in, the licence it refuses, and the client keys.</summary>
[Collection("App")]
public class SigninTests
{
    private static int _apiPort;

    /// <summary>The app reads its API address once: point it at a free loopback port for the stand-in.</summary>
    [ModuleInitializer]
    internal static void PointTheAppAtTheStandIn()
    {
        _apiPort = FreePort();
        Environment.SetEnvironmentVariable("VELRANO_API_URL", $"http://127.0.0.1:{_apiPort}/api/v1");
    }

    [AvaloniaFact]
    public async Task Signing_in_through_the_callback_applies_the_user_on_the_free_plan_and_no_licence()
    {
        var api = AccountApi.Build(new AccountApi.Options(_apiPort, AppContext.BaseDirectory, "Ada Lovelace", "ada@example.test", "1.0.0"),
            $"http://127.0.0.1:{_apiPort}");
        await api.StartAsync();
        try
        {
            var app = (App)Application.Current!;
            string callback = (await new HttpClient().GetStringAsync($"http://127.0.0.1:{_apiPort}/login")).Trim();

            await app.StartSessionAsync([callback]);
            await Until(() => UserDetailsModel.Instance.Name == "Ada Lovelace" && SubscriptionModel.Instance.Plan == "free", 400);

            Assert.True(UserDetailsModel.Instance.IsUserLogin);
            Assert.Equal("Ada Lovelace", UserDetailsModel.Instance.Name);
            Assert.Equal("free", SubscriptionModel.Instance.Plan);
            Assert.False(SubscriptionModel.Instance.IsUserVIP);
            Assert.False(string.IsNullOrEmpty(DatabaseHelper.GetSettingItemByName(Constants.SessionTokenKey)?.Value));

            // the next start restores the stored session
            UserDetailsModel.Instance.Name = "";
            await app.StartSessionAsync(null);
            Assert.Equal("Ada Lovelace", UserDetailsModel.Instance.Name);

            await ApiClient.LoginController.Logout();
            Assert.False(UserDetailsModel.Instance.IsUserLogin);
        }
        finally
        {
            await api.StopAsync();
        }
    }

    [AvaloniaFact]
    public async Task A_bad_callback_token_shows_the_sign_in_failure()
    {
        var app = (App)Application.Current!;
        var desktop = (IClassicDesktopStyleApplicationLifetime)app.ApplicationLifetime!;
        desktop.MainWindow!.Show();

        await app.StartSessionAsync(["velrano://login?state=exchange_token&token=not-a-token"]);
        CommonDialog? dialog = null;
        await Until(() => (dialog = desktop.MainWindow.OwnedWindows.OfType<CommonDialog>().FirstOrDefault()) != null, 400);

        Assert.NotNull(dialog);
        Assert.Equal("Sign-in failed", ((BaseDialogViewModel)dialog!.DataContext!).Title);
        Assert.False(UserDetailsModel.Instance.IsUserLogin);
        dialog.Close();
    }

    [AvaloniaFact]
    public async Task Without_key_files_the_start_goes_on_and_a_fresh_folder_gets_its_own_keys()
    {
        var app = (App)Application.Current!;
        string dir = AppContext.BaseDirectory;
        DatabaseHelper.UpsertSetting("key01", "");
        AppSettings.Instance.PrivateKey = "";

        File.Delete(Path.Combine(dir, "velrano.key"));
        await app.StartSessionAsync(null);
        Assert.Equal("", AppSettings.Instance.PrivateKey);

        File.Delete(Path.Combine(dir, "velrano.conf"));
        File.Delete(Path.Combine(dir, "velrano.dat"));
        await app.StartSessionAsync(null);
        Assert.True(File.Exists(Path.Combine(dir, "velrano.key")));
        Assert.Contains("PRIVATE KEY", AppSettings.Instance.PrivateKey);
    }
}
