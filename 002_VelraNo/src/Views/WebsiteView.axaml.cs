/*
 * Code-behind for the website settings view, which lets the user pick SSL certificate and key
 * files and the public root folder through the platform storage picker. A single file handler
 * tells the key button from the certificate button by the sender control's Name. From that it
 * chooses a translated title and file filters, then opens a single-selection picker. The chosen
 * item's local path is written straight onto the Website of the WebsiteViewModel in DataContext. A
 * cancelled picker, or a DataContext of another type, leaves the model unchanged.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using VelraNo.ViewModels;
using VelraNo.Helpers;

namespace VelraNo.Views;

public partial class WebsiteView : UserControl
{
    public WebsiteView()
    {
        InitializeComponent();

        this.Loaded += WebsiteView_Loaded;
    }

    void WebsiteView_Loaded(object? sender, RoutedEventArgs e)
    {
    }

    public async void OpenFileButton_Clicked(object? sender, RoutedEventArgs args)
    {
        var top = TopLevel.GetTopLevel(this);

        if (sender is not Control control)
        {
            return;
        }

        string title = string.Empty;
        List<FilePickerFileType> fileTypeFilters;

        // Only allow SSL certificate: *.crt;*.pem
        // Only allow SSL private key: *.key;*.pem
        if (control.Name == "SslKeyFileButton")
        {
            // Key
            title = LanguageManager.GetTranslatedText("WebsiteView_OpenFilePanel_Title_Key");

            // Each filter list puts the specific extensions first and adds an all-files entry, so
            // files with other names can still be chosen.
            fileTypeFilters = new List<FilePickerFileType>
            {
                new FilePickerFileType(LanguageManager.GetTranslatedText("WebsiteView_OpenFilePanel_Filter_Windows_Title"))
                {
                    Patterns = [ "*.key", "*.pem" ],
                },
                new FilePickerFileType(LanguageManager.GetTranslatedText("WebsiteView_OpenFilePanel_Filter_All_Title"))
                {
                    Patterns = [ "*.*" ],
                },
            };
        }
        else
        {
            // Cert
            title = LanguageManager.GetTranslatedText("WebsiteView_OpenFilePanel_Title_Cert");

            fileTypeFilters = new List<FilePickerFileType>
            {
                new FilePickerFileType(LanguageManager.GetTranslatedText("WebsiteView_OpenFilePanel_Filter_macOS_Title"))
                {
                    Patterns = [ "*.crt", "*.pem" ],
                },
                new FilePickerFileType(LanguageManager.GetTranslatedText("WebsiteView_OpenFilePanel_Filter_All_Title"))
                {
                    Patterns = [ "*.*" ],
                },
            };
        }

        // AllowMultiple is false, so only the first returned item is used below; an empty list
        // means the picker was cancelled.
        var storageFiles = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = fileTypeFilters
        });

        if (storageFiles.Count > 0)
        {
            if (this.DataContext is WebsiteViewModel viewModel)
            {
                // TryGetLocalPath gives null for items without a local file system path. That case
                // stores an empty string, which replaces any path set before.
                var path = storageFiles[0].TryGetLocalPath() ?? string.Empty;

                // The same Name test as above decides whether the key path or the certificate path
                // receives the file.
                if (control.Name == "SslKeyFileButton")
                {
                    // Key
                    viewModel.Website.SslKeyPath = path;
                }
                else
                {
                    // Cert
                    viewModel.Website.SslCertPath = path;
                }
            }
        }
    }

    public async void OpenFolderButton_Clicked(object? sender, RoutedEventArgs args)
    {
        var top = TopLevel.GetTopLevel(this);

        // This picker is not filtered by sender, so every button wired here sets the same
        // property.
        var storageFolders = await top.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = LanguageManager.GetTranslatedText("WebsiteView_OpenFolderPanel_Title"),
            AllowMultiple = false
        });

        if (storageFolders.Count > 0)
        {
            if (this.DataContext is WebsiteViewModel viewModel)
            {
                // As with files, a folder without a local path sets PublicRootPath to an empty
                // string.
                var path = storageFolders[0].TryGetLocalPath() ?? string.Empty;
                viewModel.Website.PublicRootPath = path;
            }
        }
    }
}
