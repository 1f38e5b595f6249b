using System.Threading.Tasks;
using Avalonia.Controls;

namespace VelraNo.Dialog;

public interface IDialogService
{
    Task<bool?> ShowConfirmation(string confirmationPrompt, string message, string title = "Confirmation",
        bool isDestructive = false, Window? owner = null, string? cancelText = null);

    Task ShowInfo(string message, string title = "Information", Window? owner = null);

    Task ShowError(string message, string title = "Error", Window? owner = null);

    Task ShowError(string message, string title, string confirmationPrompt, Window? owner = null);

    Task ShowWarning(string message, string title = "Warning", Window? owner = null);

    Task<bool?> ShowCustom(string title, UserControl content, Window? owner = null);

    void Close();
}
