/*
 * Backs an editing screen for a configuration model that is stored as JSON under CONFIG_KEY. The
 * constructor fills two combo lists, one from the websites and one from the certificates in the
 * database, and loads the stored model if one exists. The commands add and remove domain entries
 * within fixed bounds. ConfigReseted replaces ConfigModel with the stored copy. ConfigSaved writes
 * a config file, persists the JSON and then restarts a process and a service in the background.
 */
namespace VelraNo.ViewModels;

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Helpers;
using Models;
using VelraNo.ConfigHelper;
using VelraNo.ReferenceMessages;
using VelraNo.ServiceProcessManager;
using Services;
using Utils;

public partial class FrpConfigViewModel : ViewModelBase
{
    public static readonly string CONFIG_KEY = DaaLicHelper.eqy.CSX();

    public FrpConfigViewModel()
    {
        Init();
    }

    /// <summary>
    /// Each website contributes its Domains paired with its Name. Only certificates whose
    /// RequestMethod differs from DaaLicHelper.eqy.Uo() enter PublicCaCertList, with CommonName
    /// used for both arguments.
    /// </summary>
    private void Init()
    {
        var allWebsites = new ObservableCollection<Models.WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites());
        foreach (var website in allWebsites)
        {
            LocalDomainList.Add(new Models.ComboItemModel<string>(website.Domains, website.Name));
        }

        var certList = new ObservableCollection<Models.SslModel>(DatabaseHelper.GetAllCertificates());
        foreach (var cert in certList)
        {
            if (cert.RequestMethod != DaaLicHelper.eqy.Uo())
            {
                PublicCaCertList.Add(new Models.ComboItemModel<string>(cert.CommonName, cert.CommonName));
            }
        }

        var configString = DatabaseHelper.GetSettingValueByName(CONFIG_KEY);
        // When no setting is stored, ConfigModel keeps its field default, so the commands still
        // have a list to work on.
        if (!string.IsNullOrEmpty(configString))
        {
            ConfigModel = JsonSerializer.Deserialize<Models.FrpConfigModel>(configString);
        }
    }

    /// <summary>
    /// Rebuilds only the website list from the database, clearing it first so entries are not
    /// duplicated. PublicCaCertList is left as Init built it.
    /// </summary>
    public void WebSiteChanged()
    {
        LocalDomainList.Clear();
        var allWebsites = new ObservableCollection<Models.WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites());
        foreach (var website in allWebsites)
        {
            LocalDomainList.Add(new Models.ComboItemModel<string>(website.Domains, website.Name));
        }
    }

    [ObservableProperty]
    private ObservableCollection<Models.ComboItemModel<string>> localDomainList = new ObservableCollection<Models.ComboItemModel<string>>();

    [ObservableProperty]
    private ObservableCollection<Models.ComboItemModel<string>> publicCaCertList = new ObservableCollection<Models.ComboItemModel<string>>();

    [ObservableProperty]
    private bool isExpandedExample;

    /// <summary>
    /// Starts as a fresh model, so ConfigModel is non-null before Init runs.
    /// </summary>
    [ObservableProperty]
    private Models.FrpConfigModel configModel = new Models.FrpConfigModel();

    [RelayCommand]
    private void AddFrpDomainInfo()
    {
        // Caps the list at three entries. With three entries present the command does nothing.
        if (ConfigModel.FrpDomainInfoList.Count < 3)
        {
            ConfigModel.FrpDomainInfoList.Add(new Models.FrpDomainInfo());
        }
    }

    [RelayCommand]
    private void DeleteFrpDomainInfo(Models.FrpDomainInfo info)
    {
        // Keeps at least one entry. With a single entry left, the delete request is ignored.
        if (ConfigModel.FrpDomainInfoList.Count > 1)
        {
            ConfigModel.FrpDomainInfoList.Remove(info);
        }
    }

    /// <summary>
    /// Discards unsaved edits. It reloads the stored JSON, or resets to a fresh model when nothing
    /// is stored, and then shows a message.
    /// </summary>
    public void ConfigReseted()
    {
        var configString = DatabaseHelper.GetSettingByKeyName(CONFIG_KEY);
        if (!string.IsNullOrEmpty(configString))
        {
            ConfigModel = JsonSerializer.Deserialize<Models.FrpConfigModel>(configString);
        }
        else
        {
            ConfigModel = new Models.FrpConfigModel();
        }

        GlobalMessageService.ShowAsync(DaaLicHelper.eqy.CpH());
    }

    public void ConfigSaved()
    {
        // The config file is generated before the JSON is persisted, so both reflect the same
        // ConfigModel.
        ConfHelper.FrpConfGenerate(DaaLicHelper.eqy.pW(), DaaLicHelper.eqy.ps(), ConfigModel);

        var json = JsonSerializer.Serialize(ConfigModel);

        DatabaseHelper.UpsertSetting(CONFIG_KEY, json);

        // The catch covers only the kill call and the scheduling of the task. The delayed service
        // call runs after this method has returned.
        try
        {
            ProcessManager.KillProcessesByName(DaaLicHelper.eqy.aYF(), false);
            Task.Run(async () =>
             {
                 // Waits one second after killing the processes before asking ServiceManager to
                 // manage the service.
                 await Task.Delay(1000);
                 var result = await ServiceManager.ManageServiceAsync(DaaLicHelper.eqy.pI(), DaaLicHelper.eqy.Qn(), true);
                 // The refresh message and the notice are sent only when Success is true. A failed
                 // result produces neither.
                 if (result.Success == true)
                 {
                     WeakReferenceMessenger.Default.Send(new ServiceRefreshChangedMessage { Sender = new WeakReference(this), ServiceName = DaaLicHelper.eqy.pI() });
                     GlobalMessageService.ShowAsync(DaaLicHelper.eqy.Cpw());
                 }
             });
        }
        catch (Exception ex)
        {
            DebugLog.Log(DaaLicHelper.eqy.CSW() + ex.Message, DaaLicHelper.eqy.CQj(), DaaLicHelper.eqy.CSw());
        }
    }

    public void Started(bool isOk)
    {
    }

    public void Stoped(bool isOk)
    {
    }
}
