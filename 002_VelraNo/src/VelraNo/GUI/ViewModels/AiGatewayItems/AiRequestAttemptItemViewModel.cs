using Avalonia;
#nullable enable

using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Platform;
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Indentation;
using AvaloniaEdit.Indentation.CSharp;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.Search;
using AvaloniaEdit.Utils;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Avalonia;
using VelraNo.ViewModels.ConfigItems.Actions;

namespace VelraNo.ViewModels.AiGatewayItems;

/// <summary>
/// Read-only view model for one routing attempt inside a logged request.
/// </summary>
public partial class AiRequestAttemptItemViewModel : ViewModelBase
{
    /// <summary>
    /// Parses the hex string on every property read, so each brush getter returns a fresh instance.
    /// A malformed colour string would throw when the property is read, not when the object is
    /// created.
    /// </summary>
    private static IBrush Brush(string hex) => Avalonia.Media.Brush.Parse(hex);

    /// <summary>Attempt header, for example "#1 主用".</summary>
    public string Title => $"#{Index} {(Rescued ? "兜底" : (IsFallback ? "备用" : "主用"))}";

    /// <summary>Outcome keyword – 成功 / 重试 / 失败.</summary>
    public string OutcomeText => Success ? "成功"
        : (Retryable ? "重试" : "失败");

    /// <summary>Bullet color matching the outcome.</summary>
    public IBrush OutcomeBrush => Success
        ? Brush("#69B34C")
        : (Retryable ? Brush("#F0B429") : Brush("#E74C3C"));

    /// <summary>Upstream status (`200`) or "--" when no response was reached.</summary>
    public string UpstreamStatusDisplay => UpstreamStatus == 0 ? "--"
        : UpstreamStatus.ToString(CultureInfo.InvariantCulture);

    /// <summary>Bullet color for the status code (green / red / amber).</summary>
    public IBrush UpstreamStatusBrush => UpstreamStatus switch
    {
        >= 200 and < 300 => Brush("#69B34C"),
        >= 500           => Brush("#E74C3C"),
        0                => Brush("#9E9E9E"),
        _                => Brush("#F0B429"),
    };

    /// <summary>
    /// TTFT subtitle: "--" when unknown, "-- (未到达上游)" when the
    /// request never reached the upstream so no first token arrived.
    /// </summary>
    public string TtftDisplay
    {
        // Order matters: the reached-upstream check runs before the zero check. An attempt that
        // never reached upstream always shows the not-reached text, whatever TtftMs holds.
        get
        {
            if (!ReachedUpstream) return "-- (未到达上游)";
            // Zero is treated as "unknown". A genuine 0 ms first-token time would also display as
            // "--".
            if (TtftMs == 0) return "--";
            // For example, TtftMs = 350 renders as "350ms", with no space or unit conversion.
            return $"{TtftMs}ms";
        }
    }

    /// <summary>Color for the TTFT subtitle: muted when reached, red otherwise.</summary>
    public IBrush ReachedUpstreamBrush => ReachedUpstream
        ? Brush("#9E9E9E")
        : Brush("#E74C3C");

    /// <summary>"是" / "否" for whether this attempt reached an upstream provider.</summary>
    public string ReachedUpstreamText => ReachedUpstream ? "是" : "否";

    /// <summary>"是" / "否" for whether this attempt's error triggers a fallback retry.</summary>
    public string RetryableText => Retryable ? "是" : "否";

    /// <summary>Color for the retryable subtitle.</summary>
    public IBrush RetryableBrush => Retryable
        ? Brush("#F0B429")
        : Brush("#69B34C");

    /// <summary>
    /// Whitespace-only emails count as absent. This must stay the same test as
    /// HasSubscriptionAccount so the placeholder and the visibility flag never disagree.
    /// </summary>
    public string SubscriptionAccountDisplay => string.IsNullOrWhiteSpace(SelectedSubscriptionAccountEmail)
        ? "--"
        : SelectedSubscriptionAccountEmail;

    /// <summary>
    /// Mirrors the condition in SubscriptionAccountDisplay. When this is false, that property shows
    /// "--".
    /// </summary>
    public bool HasSubscriptionAccount => !string.IsNullOrWhiteSpace(SelectedSubscriptionAccountEmail);

    /// <summary>"#channel name" pill, or "--" for direct/legacy logs.</summary>
    public string ChannelDisplay => ChannelId > 0
        ? "#" + ChannelId.ToString(CultureInfo.InvariantCulture)
            + (string.IsNullOrWhiteSpace(ChannelName) ? "" : " " + ChannelName)
        : "--";

    /// <summary>Model column text or placeholder.</summary>
    public string ModelDisplay => string.IsNullOrWhiteSpace(Model) ? "--" : Model;

    /// <summary>Carrier-level error message, shown only when not successful.</summary>
    public string ErrorText => string.IsNullOrWhiteSpace(Error)
        ? "服务端调度错误"
        : Error;

    /// <summary>Inline error message color (red).</summary>
    public IBrush ErrorTextBrush => Brush("#E74C3C");
}
