/*
 * User control that, when pressed by a user who is not VIP, creates an UpgradePromptView and sends
 * it as a DialogdMessage on the default weak-reference messenger, leaving whichever recipient
 * handles that message to show it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using VelraNo.Services;
using VelraNo.ViewModels;
using System;
using Avalonia.Markup.Xaml;
using VelraNo.Models;
using Avalonia.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace VelraNo.Views
{
    public partial class MemberIconView : UserControl
    {
        public MemberIconView()
        {
            InitializeComponent();
        }

        // 处理鼠标按下事件
        private void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // 只有非 VIP 用户可以看到升级提示
            if (SubscriptionModel.Instance.IsUserVIP == true)
            {
                // Only an exact true for IsUserVIP skips the prompt; any other value goes on to
                // show it.
                return;
            }

            // 创建要显示的用户控件实例
            var content = new UpgradePromptView();

            // The sender is wrapped in a WeakReference, so the message itself does not keep this
            // view alive.
            WeakReferenceMessenger.Default.Send(new DialogdMessage()
            {
                SenderRef = new WeakReference(this),
                UsercontrData = content
            });
        }
    }
}
