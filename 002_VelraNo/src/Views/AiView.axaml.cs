/*
 * Code-behind for the AI view. Once the view is loaded, it asks an AiViewModel DataContext to load
 * its data. It lets the user pick a folder whose local path becomes the Ollama models setting. It
 * also sends a DialogMessage carrying an UpgradePromptView through the default weak-reference
 * messenger.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using VelraNo.ViewModels;
using VelraNo.Messages;
using Avalonia.Platform.Storage;

using CommunityToolkit.Mvvm.Messaging;

namespace VelraNo.Views;

public partial class AiView : UserControl
{
    public AiView()
    {
        InitializeComponent();

        Loaded += AiView_Loaded;
    }

    private void AiView_Loaded(object? sender, RoutedEventArgs e)
    {
        if (DataContext is AiViewModel vm)
        {
            vm.LoadData();
        }
    }

    public async void OpenFolderButton_Clicked(object? sender, RoutedEventArgs args)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        var options = new FolderPickerOpenOptions
        {
            Title = "选择文件夹",
            AllowMultiple = false
        };
        var result = await topLevel?.StorageProvider.OpenFolderPickerAsync(options);

        if (result?.Count > 0)
        {
            if (DataContext is AiViewModel vm)
            {
                // A folder with no local path sets the models setting to an empty string.
                string selectFolder = result[0].TryGetLocalPath() ?? string.Empty;
                vm.OllamaConfig.Models = selectFolder;
            }
        }
    }
    
    private void UpgradeButton_Click(object sender, RoutedEventArgs e)
    {
        var view = new UpgradePromptView();
        // The owner is held by a WeakReference, so the message does not keep this view alive.
        WeakReferenceMessenger.Default.Send(new DialogMessage { Owner = new WeakReference(this), View = view });
    }
}
