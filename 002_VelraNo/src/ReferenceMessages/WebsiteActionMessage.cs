namespace VelraNo.ReferenceMessages;

/// <summary>What a site row (WebsiteNavButton) did to its site: started (enabled) or paused (disabled).</summary>
public enum WebsiteAction
{
    Start,
    Pause,
}

/// <summary>Sent by a site row after it stored the site's new state; the Projects page writes the site's vhost and hosts entries.</summary>
public class WebsiteActionMessage
{
    public WeakReference Sender { get; set; }
    public WebsiteAction Action { get; set; }
    public string Domain { get; set; }
    public long WebsiteId { get; set; }
}
