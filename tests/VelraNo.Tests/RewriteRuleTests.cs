using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.ViewModels;
using VelraNo.Views;
using Xunit;
using static VelraNo.Tests.WebsiteTests;

namespace VelraNo.Tests;

/// <summary>Custom rewrite rules (Templates table): made in the editor opened from the projects page, chosen for a site, written into its vhost.</summary>
[Collection("App")]
public class RewriteRuleTests
{
    private const string Location = "location / {\n    try_files $uri $uri/ /index.php?velrano_rule=1&$args;\n}";

    [AvaloniaFact]
    public async Task A_rule_made_from_the_projects_page_is_attached_to_a_site_and_its_vhost_holds_it()
    {
        await WithSetup(async (temp, hosts) =>
        {
            try
            {
                var desktop = (IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!;
                var main = Assert.IsType<MainWindowViewModel>(desktop.MainWindow!.DataContext);
                var page = (WebsiteViewModel)main.MainMenus.Single(m => m.ViewModel is WebsiteViewModel).ViewModel;
                page.NewWebsiteCommand.Execute(null);
                page.Website.Name = "rules";
                page.Website.Domains = "rules.velrano.test";
                page.Website.WebsiteType = WebsiteType.Php;
                page.Website.PublicRootPath = temp;
                page.Website.PhpVersion = "8.2";

                // New rule… opens the editor over the page; Save stores it and the page offers it
                page.NewRewriteRuleCommand.Execute(null);
                var frame = Assert.IsType<EditConfigView>(Assert.IsType<Border>(main.OverlayContent).Child);
                var editor = Assert.IsType<RewriteRuleEditViewModel>(frame.BusinessPage);
                editor.RuleName = "velrano_test_rule";
                editor.LocationContent = Location;
                frame.OnSavedCommand!.Execute(null);
                Dispatcher.UIThread.RunJobs();
                Assert.NotNull(editor.RuleId);

                page.SelectedRewriteRule = page.RewriteRuleOptions.Single(o => o.DisplayName == "velrano_test_rule");
                await page.SaveWebsiteCommand.ExecuteAsync(null);

                var vhost = File.ReadAllText(Vhost("rules.velrano.test"));
                Assert.Contains("# velrano_test_rule", vhost);
                Assert.Contains("/index.php?velrano_rule=1&$args;", vhost);
                var check = NginxT();
                Assert.True(check.Code == 0, check.Output);

                // a rule a site uses is not deleted
                var rules = new RewriteRuleManager();
                Assert.Equal(RewriteRuleError.RuleInUse, rules.DeleteCustomRule(editor.RuleId!.Value).Error);

                // duplicate (the sheet's job): a new custom rule with the same text
                editor.PrepareDuplicate();
                Assert.True(editor.DuplicateRule());
                var copy = rules.GetRuleById(editor.DuplicatedRuleId!.Value)!;
                Assert.Equal(("nginx_custom_velrano_test_ruleCopy", rules.GetRuleById(editor.RuleId.Value)!.Template), (copy.Name, copy.Template));
            }
            finally
            {
                DatabaseHelper.DeleteTemplateByName("nginx_custom_velrano_test_rule");
                DatabaseHelper.DeleteTemplateByName("nginx_custom_velrano_test_ruleCopy");
            }
        });
    }

    [AvaloniaFact]
    public void Refused_rules_empty_name_duplicate_name_unbalanced_braces()
    {
        var rules = new RewriteRuleManager();
        try
        {
            Assert.Equal(RewriteRuleError.InvalidName, rules.CreateCustomRule("", Location, WebServerType.NGINX).Error);
            Assert.True(rules.CreateCustomRule("velrano_dup", Location, WebServerType.NGINX).Success);
            Assert.Equal(RewriteRuleError.DuplicateName, rules.CreateCustomRule("velrano_dup", Location, WebServerType.NGINX).Error);
            Assert.Equal(RewriteRuleError.UnbalancedBraces, rules.CreateCustomRule("velrano_braces", "location / {", WebServerType.NGINX).Error);
            Assert.Null(DatabaseHelper.GetTemplateByName("nginx_custom_velrano_braces"));

            // the editor refuses the same and keeps the rule unsaved
            var editor = new RewriteRuleEditViewModel(WebServerType.NGINX, null) { RuleName = "velrano_dup", LocationContent = Location };
            Assert.False(editor.SaveRule());
            Assert.Null(editor.RuleId);
        }
        finally
        {
            DatabaseHelper.DeleteTemplateByName("nginx_custom_velrano_dup");
        }
    }
}
