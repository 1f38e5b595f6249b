/*
 * Converts a TokenInfo into a read-only row for choosing an existing key. The constructor copies
 * the id, name and allowed channels and builds the row's single-line label from them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.ViewModels.AiGatewayItems;

public sealed class SetupExistingKeyRow
{
    private readonly string _id;
    private readonly string _name;
    private readonly IReadOnlyList<string>? _allowedChannels;
    private readonly string _label;

    public string Id => _id;
    public string Name => _name;
    public IReadOnlyList<string>? AllowedChannels => _allowedChannels;
    public string Label => _label;
    public SetupExistingKeyRow(VelraNo.Models.TokenInfo info)
    {
        _id = info.Id;
        _name = info.Name;
        _allowedChannels = info.AllowedChannels;
        // A null or empty channel list, or one containing "*", gives the all-channels text. Any
        // other list gives the limit text formatted with the channel count; for example, three
        // channels format the count 3.
        var capability = info.AllowedChannels is { Count: > 0 }
                             ? info.AllowedChannels.Contains("*")
                                     ? LanguageManager.GetTranslatedText("ai_gateway_token_scope_all")
                                     : string.Format(LanguageManager.GetTranslatedText("ai_gateway_client_reusable_channel_limit"), info.AllowedChannels.Count)
                             : LanguageManager.GetTranslatedText("ai_gateway_token_scope_all");
        var createdLabel = string.Empty;
        // CreatedAt is parsed with the invariant culture, and text without an offset is taken as
        // UTC. It is then shown in local time as "yyyy-MM-dd HH:mm".
        if (!string.IsNullOrEmpty(info.CreatedAt)
            && DateTimeOffset.TryParse(info.CreatedAt,
                                       System.Globalization.CultureInfo.InvariantCulture,
                                       System.Globalization.DateTimeStyles.AssumeUniversal
                                       | System.Globalization.DateTimeStyles.AdjustToUniversal,
                                       out var created))
        {
            var localText = created.ToLocalTime()
                                   .ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.CurrentCulture);
            createdLabel = " · " + string.Format(LanguageManager.GetTranslatedText("ai_gateway_setup_existing_key_row_created_at"), localText);
        }
        else if (!string.IsNullOrEmpty(info.CreatedAt))
        {
            // Text that does not parse is shown exactly as stored. An empty CreatedAt adds no
            // suffix at all.
            createdLabel = " · " + info.CreatedAt;
        }

        // Produces a label such as "name · scope" followed by the created-at suffix when there is
        // one.
        _label = info.Name + " · " + capability + createdLabel;
    }
}
