/*
 * User control offering an upgrade. Cancel hides the control. Upgrade builds a join address from
 * the user's Uid and an MD5 hash of it, then opens it through UriHelper.
 */
using System.Diagnostics;
using Avalonia.Interactivity;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.ViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace VelraNo.Views
{
    public partial class UpgradePromptView : UserControl
    {
        public UpgradePromptView()
        {
			InitializeComponent();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Only IsVisible changes; the control stays in its parent and can be shown again.
            this.IsVisible = false;
        }

        private void Upgrade_Button_Click(object sender, RoutedEventArgs e)
        {
			// A null Uid is hashed as an empty string, and the string concatenation below inserts
			// nothing in its place.
			string md5 = RsaOaepHelper.Md5Hash(AppSettings.Instance.Uid ?? "");
			string parameters = "/join/a/" + AppSettings.Instance.Uid + "/b/" + md5;
			string url = "https://portal.example/en" + parameters + "/?lang=lang";
			UriHelper.OpenUriByUrl(url);
        }
    }
}
