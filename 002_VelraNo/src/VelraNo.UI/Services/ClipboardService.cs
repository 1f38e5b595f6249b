/*
 * Copies text to the system clipboard through the window passed in at construction, awaiting
 * Avalonia's asynchronous clipboard call.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Window = Avalonia.Controls.Window;

namespace VelraNo.Services;

public class ClipboardService
{
    private readonly Avalonia.Controls.Window _parentWindow;

    public ClipboardService(Avalonia.Controls.Window parentWindow)
    {
        _parentWindow = parentWindow;
    }

    public async Task SetText(string text)
    {
        // Window derives from TopLevel, which exposes the Clipboard used here.
        await ((TopLevel)_parentWindow).Clipboard.SetTextAsync(text);
    }
}
