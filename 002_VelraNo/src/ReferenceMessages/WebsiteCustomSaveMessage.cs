/*
 * Weak sender plus config text and action strings that start empty, not null.
 */
namespace VelraNo.ReferenceMessages
{
    public class WebsiteCustomSaveMessage
    {
        public WeakReference Sender { get; set; }
        public string ConfigConent { get; set; } = string.Empty;
        public string Action { get; set; } = string.Empty;
    }
}
