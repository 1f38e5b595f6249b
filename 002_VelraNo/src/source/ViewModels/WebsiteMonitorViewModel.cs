/*
 * Shows the stored websites and turns row commands into actions: opening a site in the browser,
 * asking an editor to open it by message, opening its log, and enabling or disabling it. The list
 * is reloaded from the database at construction and whenever a WebsiteChangedMessage arrives.
 * Start and stop share one order of steps: set the flag, save it, rewrite hosts and site config
 * together, restart the web server, notify the user, then broadcast the change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

public partial class WebsiteMonitorViewModel : ViewModelBase
{
    [ObservableProperty] private ObservableCollection<WebsiteNavItemModel> _websiteList;

    public WebsiteMonitorViewModel()
    {
        InitData();

        // The handler ignores sender and message, so any WebsiteChangedMessage, including the ones
        // this class sends after start or stop, reloads the whole list.
        WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, (_, __) => { InitData(); });
    }

    public void InitData()
    {
        // The collection is replaced, not edited in place, so item objects held from before a
        // reload are no longer in the list.
        WebsiteList = new ObservableCollection<WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites());
    }

    [RelayCommand]
    private async Task OpenWebSiteInBroswer(object? parameter)
    {
        if (parameter is WebsiteNavItemModel website)
        {
            WebsiteViewModel.OpenUrlInBrowser((website.IsHttps ? "https://" : "http://") +
            website.Domains.Split(",", StringSplitOptions.None).FirstOrDefault());

            await GlobalMessageService.ShowAsync(
                LanguageManager.GetTranslatedText("Website.OpenSuccess")
            );
        }
    }

    [RelayCommand]
    private void EditWebSite(object? parameter)
    {
        if (parameter is WebsiteNavItemModel website)
        {
            // The sender is wrapped in a WeakReference so the message does not keep this view
            // model alive.
            WeakReferenceMessenger.Default.Send(new EditWebsiteMessage
            {
                Sender = new WeakReference(this),
                Website = website
            });
        }
    }

    [RelayCommand]
    private void ViewWebSiteLog(object? parameter)
    {
        // The log name uses the whole Domains string, so "a.test,b.test" maps to
        // "logs/a.test,b.test.log".
        if (parameter is WebsiteNavItemModel website)
            ServiceItemModel.OpenLogFile(PathConvertor.GetFullPath(
                "logs/", website.Domains + ".log"
            ));
    }

    [RelayCommand]
    private async Task StartWebSite(object? parameter)
    {
        if (parameter is WebsiteNavItemModel website)
        {
            // Only deletable sites or sites whose IsEditable is exactly true are changed; others
            // ignore the command without a message.
            if (website.IsDeletable || website.IsEditable == true)
            {
                website.IsEnabled = true;

                DatabaseHelper.UpdateWebsiteStatus(website.Id, website.IsEnabled);

                // Hosts and config are rewritten at the same time, and both must finish before the
                // restart so the server loads the new files.
                await Task.WhenAll(
                    WebsiteViewModel.UpdateHosts(WebsiteList),
                    WebsiteViewModel.ProcessWebsiteConfigFile(website)
                );

                await ServiceProcessManager.ServiceManager.ManageWebServer("restart");

                await GlobalMessageService.ShowAsync(
                    LanguageManager.GetTranslatedText("Websites.WebsiteStarted")
                );
                // Broadcasting after the restart lets this and other listeners reload the saved
                // state.
                WeakReferenceMessenger.Default.Send(new WebsiteChangedMessage
                {
                    Sender = new WeakReference(this)
                });
            }
        }
    }

    [RelayCommand]
    private async Task StopWebSite(object? parameter)
    {
        if (parameter is WebsiteNavItemModel website)
        {
            // Uses the same guard and step order as start, with the flag set to false.
            if (website.IsDeletable || website.IsEditable == true)
            {
                website.IsEnabled = false;

                DatabaseHelper.UpdateWebsiteStatus(website.Id, website.IsEnabled);

                await Task.WhenAll(
                    WebsiteViewModel.UpdateHosts(WebsiteList),
                    WebsiteViewModel.ProcessWebsiteConfigFile(website)
                );

                await ServiceProcessManager.ServiceManager.ManageWebServer("restart");

                await GlobalMessageService.ShowAsync(
                    LanguageManager.GetTranslatedText("Websites.WebsiteStopped")
                );
                WeakReferenceMessenger.Default.Send(new WebsiteChangedMessage
                {
                    Sender = new WeakReference(this)
                });
            }
        }
    }
}
