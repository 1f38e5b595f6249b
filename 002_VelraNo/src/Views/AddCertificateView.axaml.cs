/*
 * Keeps the certificate log scrolled to its newest content. Each change to the Text property of
 * LogText scrolls LogScrollViewer to its end, and the handler is detached when the control is
 * unloaded.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace VelraNo.Views;

public partial class AddCertificateView : UserControl
{
    public AddCertificateView()
    {
        InitializeComponent();
        
        // 监听日志文本属性变化
        LogText.PropertyChanged += LogText_PropertyChanged;
    }
    
    private void LogText_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // PropertyChanged fires for every property, so only Text changes cause a scroll.
        if (e.Property == TextBlock.TextProperty)
        {
            // 文本发生变化时，滚动到底部
            ScrollToBottom();
        }
    }
    
    private void ScrollToBottom()
    {
        LogScrollViewer.ScrollToEnd();
    }
    
    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        
        // 取消事件订阅
        LogText.PropertyChanged -= LogText_PropertyChanged;
    }
}
