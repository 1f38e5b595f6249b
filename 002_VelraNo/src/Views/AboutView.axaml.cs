/*
 * Turns on debug mode after ten presses on the version panel and later turns it off. On the tenth
 * press, while AppSettings.DebugOpen is false, the counter resets, the time is recorded, a message
 * is shown and a one-minute timer starts. Each tick checks whether more than 30 minutes have
 * passed since that time. If so, it clears the flag, shows a message and stops the timer.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Threading;
using VelraNo.Helpers;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.Views;

public partial class AboutView : UserControl
{
    /// <summary>
    /// Only the exact value 10 triggers, and only together with the debug flag being off.
    /// </summary>
    private int clickCount = 0;
    /// <summary>
    /// This field is static, so the start time is shared by every AboutView instance.
    /// </summary>
    private static DateTime lastClickTime = DateTime.MinValue;
    
    // 1分钟定时器，用于检查是否超时
    private DispatcherTimer? debugModeTimer;
    
    public AboutView()
    {
        this.InitializeComponent();
    }
    
    private void VersionPanel_OnClick(object? sender, PointerPressedEventArgs e)
    {
        clickCount++;
        if (clickCount == 10 && AppSettings.DebugOpen == false)
        {
            clickCount = 0;
            lastClickTime = DateTime.Now;

            AppSettings.DebugOpen = true;
            VelraNo.Utils.GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("调试模式已开启"));
            
            StartDebugModeTimer();
        }
    }
    
    
    private void StartDebugModeTimer()
    {
        debugModeTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMinutes(1)
        };
        debugModeTimer.Tick += DebugModeTimer_Tick;
        debugModeTimer.Start();
    }
    
    private async void DebugModeTimer_Tick(object? sender, EventArgs e)
    {
        await CheckDebugModeTimeout();
    }
    
    private Task CheckDebugModeTimeout()
    {
        TimeSpan timeElapsed = TimeSpan.Zero;

        timeElapsed = DateTime.Now - lastClickTime;
        
        // Example: debug mode turned on at 10:00 is turned off on the first tick after 10:30,
        // around 10:31.
        if (timeElapsed.TotalMinutes > 30)
        {
            AppSettings.DebugOpen = false;
            VelraNo.Utils.GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("调试模式已关闭"));
            debugModeTimer.Stop();
        }
        return Task.CompletedTask;
    }
}
