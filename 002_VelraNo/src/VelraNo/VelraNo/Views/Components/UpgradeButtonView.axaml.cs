using Avalonia.Controls;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ReferenceMessages;
using System;
using System.Diagnostics.CodeAnalysis;

namespace VelraNo.Views;

/// <summary>
/// 升级按钮视图，用于显示升级通知和处理升级操作。
/// Upgrade button view for displaying upgrade notifications and handling upgrade actions.
/// </summary>
public partial class UpgradeButtonView : UserControl
{
    /// <summary>
    /// 初始化 <see cref="UpgradeButtonView"/> 类的新实例。
    /// Initializes a new instance of the <see cref="UpgradeButtonView"/> class.
    /// </summary>
    public UpgradeButtonView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 处理升级按钮的点击事件。
    /// Handles the click event of the upgrade button.
    /// </summary>
    /// <param name="sender">事件源。 The event sender.</param>
    /// <param name="e">事件数据。 The event data.</param>
    private void UpgradeButton_OnClick(object sender, RoutedEventArgs e)
    {
        // A fresh prompt view is built on every click and handed to whichever recipient of
        // UpgradeViewRequestedMessage displays it.
        var upgradeView = new UpgradePromptView();
        // The sender is wrapped in a WeakReference so the message does not keep this button alive;
        // with no recipient registered, nothing happens.
        WeakReferenceMessenger.Default.Send(new UpgradeViewRequestedMessage
        {
            Sender = new WeakReference(this),
            Content = upgradeView
        });
    }
}
