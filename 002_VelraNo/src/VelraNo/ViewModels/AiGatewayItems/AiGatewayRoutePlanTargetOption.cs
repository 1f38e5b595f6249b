/*
 * Wraps a token as a selectable target option and reports selection changes through a supplied
 * callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayRoutePlanTargetOption : ObservableObject
{
    private readonly Action _changed;

    [ObservableProperty]
    private bool isSelected;

    public string Id { get; }

    public string Name { get; }

    public string Kind { get; }

    public AiGatewayRoutePlanTargetOption(TokenInfo token, bool selected, Action changed)
    {
        Id = token.Id;
        Name = token.Name;
        Kind = string.IsNullOrWhiteSpace(token.ClientKind) ? LanguageManager.GetTranslatedText("Token") : token.ClientKind;
        // Assign this before IsSelected, because passing true changes IsSelected from its false
        // default, which runs OnIsSelectedChanged and invokes the callback during construction.
        _changed = changed;
        IsSelected = selected;
    }

    partial void OnIsSelectedChanged(bool value)
    {
        _changed();
    }
}
