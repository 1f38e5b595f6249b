using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

/// <summary>
/// Sign-in view (LoginView): opens the account website in the browser. After signing in there, the website
/// calls back into the app with a <c>velrano://…?state=…&amp;token=…</c> link, which
/// <c>App.HandleVelraNoProtocolUrl</c> turns into a session (exchange of the one-time code, then LoginController.Login).
/// </summary>
public partial class LoginViewModel : ViewModelBase
{
    /// <summary>True once the browser sign-in has been started; the view then says to finish it in the browser.</summary>
    [ObservableProperty] private bool _isWaitingForBrowser;

    /// <summary>The sign-in address that was opened, shown so it can be copied when no browser opens.</summary>
    [ObservableProperty] private string _signInUrl = string.Empty;

    /// <summary>
    /// The browser sign-in page: {WebUrl}/login with the state the callback must carry
    /// (<see cref="Constants.PROTOCOL_STATE_EXCHANGE_TOKEN"/>: a one-time code the app exchanges for its session)
    /// and this installation's uid with its MD5 signature (as in the upgrade link).
    /// </summary>
    public static string BuildSignInUrl()
    {
        string uid = AppSettings.Instance.Uid ?? string.Empty;
        return AppSettings.WebUrl.TrimEnd('/') + "/login?client=desktop"
            + "&state=" + Constants.PROTOCOL_STATE_EXCHANGE_TOKEN
            + "&uid=" + Uri.EscapeDataString(uid)
            + "&md5=" + RsaOaepHelper.Md5Hash(uid);
    }

    [RelayCommand]
    private void SignInWithBrowser()
    {
        SignInUrl = BuildSignInUrl();
        DebugLog.Log("Opening the browser sign-in", "LoginViewModel.SignInWithBrowser");
        UriHelper.OpenUriByUrl(SignInUrl);
        IsWaitingForBrowser = true;
    }
}
