/*
 * Code-behind for a sheet with two button handlers: one closes the window hosting this control,
 * and the other sends a PresentOverlayMessage carrying a new UpgradePromptView to whichever
 * recipient listens.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Messages;
using VelraNo.ViewModels.AiGatewayItems;

namespace VelraNo.Views.AiGatewayItems
{
    public partial class AiGatewayBudgetManageSheetView : UserControl
    {
        public AiGatewayBudgetManageSheetView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the top level is not a Window, the cast yields null and the click does nothing.
        /// </summary>
        private void Close_Click(object? sender, RoutedEventArgs e) =>
            (TopLevel.GetTopLevel(this) as Window)?.Close();

        private void Upgrade_Click(object? sender, RoutedEventArgs e) =>
            WeakReferenceMessenger.Default.Send(new PresentOverlayMessage
            {
                Owner = new WeakReference(this),
                Content = new UpgradePromptView()
            });
    }
}
