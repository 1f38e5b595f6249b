/*
 * Backs the PHP extension view, binding it to a PhpExtensionDataModel created in the constructor
 * and offering a command that opens documentation links.
 */
using System;
using System.Diagnostics;
using VelraNo.Controls;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels
{
    public partial class PhpExtensionViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PhpExtensionViewModel()
        {
            PhpExtensionData = new PhpExtensionDataModel();
        }
        
        [ObservableProperty]
        private PhpExtensionDataModel _phpExtensionData;

        [RelayCommand]
        public void OpenDocument(string url)
        {
            // The URL must parse as absolute http or https; other input is silently ignored, and
            // the shell opens accepted links with the default handler.
            if (Uri.TryCreate(url, UriKind.Absolute, out var result) && 
                (result.Scheme == Uri.UriSchemeHttp || result.Scheme == Uri.UriSchemeHttps))
            {
                // Open Document URL
                Process.Start(new ProcessStartInfo
                {
                    FileName = result.AbsoluteUri,
                    UseShellExecute = true,
                    CreateNoWindow = true
                });
            }
        }
    }
}
