/*
 * Shows a guide of six numbered points, whose title, button captions, points and footer are
 * translated from keys in a GuidePayload. The payload constructor stores the payload and fills
 * every label once. The parameterless constructor leaves the XAML content untouched, because
 * ApplyPayload returns early without a payload. Either button hides the control, and only the
 * primary button then runs the payload's PrimaryAction.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using VelraNo.Dialog;
using VelraNo.Helpers;

namespace VelraNo.Views.AiGatewayItems;

/// <summary>
/// Generic "How to Use" guide disclosed from the AI Gateway page.
/// Populated entirely from a <see cref="GuidePayload"/>.
/// </summary>
public partial class AiGatewayGuideView : UserControl
{
    public const string FactoryViewName = "AiGatewayGuide";

    private readonly GuidePayload? _payload;

    public AiGatewayGuideView()
    {
        InitializeComponent();
    }

    public AiGatewayGuideView(GuidePayload payload) : this()
    {
        _payload = payload ?? throw new ArgumentNullException(nameof(payload));
        ApplyPayload();
    }

    private void ApplyPayload()
    {
        if (_payload is null)
        {
            return;
        }

        TitleLabel.Text = LanguageManager.GetTranslatedText(_payload.TitleKey);
        PrimaryButton.Content = LanguageManager.GetTranslatedText(_payload.PrimaryLabelKey);
        SecondaryButton.Content = LanguageManager.GetTranslatedText(_payload.SecondaryLabelKey);

        // Trailing dots are trimmed, so the prefixes "guide." and "guide" both give keys such as
        // "guide.point_one". A null prefix gives ".point_one".
        string prefix = (_payload.PointPrefix ?? string.Empty).TrimEnd('.');
        PointOneLabel.Text = LanguageManager.GetTranslatedText(prefix + ".point_one");
        PointTwoLabel.Text = LanguageManager.GetTranslatedText(prefix + ".point_two");
        PointThreeLabel.Text = LanguageManager.GetTranslatedText(prefix + ".point_three");
        PointFourLabel.Text = LanguageManager.GetTranslatedText(prefix + ".point_four");
        PointFiveLabel.Text = LanguageManager.GetTranslatedText(prefix + ".point_five");
        PointSixLabel.Text = LanguageManager.GetTranslatedText(prefix + ".point_six");

        // Without a footer key the note is hidden instead of showing the translation of a blank
        // key.
        if (string.IsNullOrWhiteSpace(_payload.FooterNoteKey))
        {
            FooterNote.IsVisible = false;
        }
        else
        {
            FooterNote.Text = LanguageManager.GetTranslatedText(_payload.FooterNoteKey);
        }
    }

    private void PrimaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The guide is hidden before the action runs, so the action sees it already closed.
        IsVisible = false;
        _payload?.PrimaryAction?.Invoke();
    }

    private void SecondaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        IsVisible = false;
    }
}
