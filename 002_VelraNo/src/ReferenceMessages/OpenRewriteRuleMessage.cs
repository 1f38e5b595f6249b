using VelraNo.Models;

namespace VelraNo.ReferenceMessages;

/// <summary>
/// Opens the rewrite-rule editor (RewriteRuleEditViewModel) of <see cref="WebServer"/> in the main window:
/// the rule <see cref="RuleId"/>, or a new rule when it is null. Sent by the website page's rewrite-rule control
/// and by the editor itself after a duplicate.
/// </summary>
public class OpenRewriteRuleMessage
{
    public WeakReference Sender { get; set; }
    public WebServerType WebServer { get; set; }
    public long? RuleId { get; set; }
}
