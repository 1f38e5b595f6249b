/*
 * Backs the language package page. It holds menu groups for PHP and Node.js versions and shows
 * this page titled with the selected package's Name. It also provides commands that navigate to a
 * package or start and stop its services. StartService and StopService split an
 * EventDrivenCommandItem's Command on "&" and drive each part through TermPty or ProcessHelper.
 * LoadingIndicatorColor serves as the item's state: "Orange" while working, "Green" after a start
 * and "Red" after a stop.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Messenger;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels;

public partial class LanguageViewModel : BasePageViewModel
{
    public override string Key => "PackageList";

    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _phpVersionMenus = new();
    [ObservableProperty]
    private bool _isPhpVersionGroupExpanded = true;
    [ObservableProperty]
    private ObservableCollection<SubNavItemModel> _nodejsVersionMenus = new();
    [ObservableProperty]
    private bool _isNodejsVersionGroupExpanded = true;

    #region 菜单
    [ObservableProperty]
    private string? _pageTitle;

    [RelayCommand]
    private Task MenuItemSelected(object? item)
    {
        if (item == null)
            return Task.CompletedTask;

        // The title is read through dynamic, so the runtime package type must expose a Name
        // property or this throws.
        if (item is VelraNo.Core.Package.IPackage)
        {
            CurrentPage = this;
            IsCurrentService = false;
            PageTitle = ((dynamic)item).Name;
        }
        return Task.CompletedTask;
    }
    #endregion

    #region 页面切换重置
    [RelayCommand]
    private void Reseted()
    {

    }
    
    [RelayCommand]
    private void Saved()
    {

    }
    #endregion

    #region 服务︙
    [RelayCommand]
    private void NavigateToPackage(string key)
    {
        // Only the view key is sent; whatever receives NavigationReq performs the switch.
        Messenger.Send(new NavigationReq { ViewKey = key });
    }

    [RelayCommand]
    private void StartService(object? item)
    {
        // Inputs that aren't an EventDrivenCommandItem, and items with a null Command, are
        // ignored.
        if (item is not EventDrivenCommandItem)
            return;

        var model = (EventDrivenCommandItem)item;
        if (model.Command == null)
            return;

        // The work runs on a thread-pool thread, so the command returns at once.
        Task.Run(async () =>
        {
            // 服务启动的过程中，不允许在再次启动
            if (model.LoadingIndicatorColor == "Orange")
                return;

            // Example: "a.cmd & svc" becomes ["a.cmd", "svc"]; empty pieces are dropped and each
            // piece is trimmed.
            var commands = model.Command
                .Split("&", StringSplitOptions.RemoveEmptyEntries)
                .Select(t => t.Trim()).ToArray();

            // This is set before any command runs, so a repeat click during the loop sees "Orange"
            // and returns early.
            model.LoadingIndicatorColor = "Orange";

            // The panel is opened before any text is fed to the terminal.
            await OpenPanel();
            for (int i = 0; i < commands.Length; i++)
            {
                var command = commands[i];
                if (command.EndsWith(".cmd"))
                {
                    try
                    {
                        // Before each script, each value from OpenSSLContext.EnvironmentVariables
                        // is fed to the terminal. The script is then run through cmd /c with
                        // model.Args appended, and a failure is only traced.
                        foreach (var kv in OpenSSLContext.EnvironmentVariables())
                            TermPty.FeedText(kv.Value);
                        TermPty.FeedText($"cmd /c \"{command}\" {model.Args}\r");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Execute postinstall script:{command}, message:{ex.Message}");
                    }
                }
                else if (command.EndsWith(".bat"))
                {
                    // .bat scripts are handled exactly like .cmd scripts.
                    try
                    {
                        foreach (var kv in OpenSSLContext.EnvironmentVariables())
                        TermPty.FeedText(kv.Value);
                        TermPty.FeedText($"cmd /c \"{command}\" {model.Args}\r");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"Execute postinstall script:{command}, message:{ex.Message}");
                    }
                }
                else
                {
                    // Other commands get " restart" or " start" appended. After the first pass,
                    // ServiceAction becomes Restart, so later clicks restart instead of start.
                    if (model.ServiceAction == VelraNo.Models.ServiceAction.Restart)
                        TermPty.FeedText($"{command} restart\r");
                    else
                        TermPty.FeedText($"{command} start\r");
                }
                // There is a 500 ms pause between commands.
                await Task.Delay(500);
            }

            model.LoadingIndicatorColor = "Green";
            model.ServiceAction = VelraNo.Models.ServiceAction.Restart;
        });
    }

    [RelayCommand]
    private void StopService(object? item)
    {
        if (item is not EventDrivenCommandItem)
            return;

        var model = (EventDrivenCommandItem)item;
        if (model.Command == null)
            return;

        Task.Run(async () =>
        {
            // All stop work, including ProcessHelper.RunWith, runs inside this UI-thread dispatch.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                model.LoadingIndicatorColor = "Orange";

                var commands = model.Command
                    .Split("&", StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => t.Trim()).ToList();

                foreach (var command in commands)
                {
                    if (command.EndsWith(".cmd"))
                    {
                        // A .cmd is resolved through FileSystem.FostPath and skipped unless the
                        // result still ends in .cmd and the file exists; errors from running it
                        // are swallowed.
                        if (FileSystem.FostPath(command) is var path && (!path.EndsWith(".cmd") || !File.Exists(path)))
                            continue;

                        try
                        {
                            Trace.WriteLine("execute stop script:" + path);
                            ProcessHelper.RunWith(path);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        // \x03 is the Ctrl+C character, sent first to interrupt whatever is
                        // running in the terminal before "<command> stop".
                        TermPty.FeedText($"\x03{command} stop\r");
                    }
                }
                // The indicator turns red after every command has been issued, whether or not any
                // stop succeeded.
                model.LoadingIndicatorColor = "Red";
            });
        });
    }
    #endregion

}
