/*
 * Message carrying a language string plus a weakly held sender reference.
 */
namespace VelraNo.ReferenceMessages;

public class LanguageChangedMessage
{
    public WeakReference Sender { get; set; }
    public string Language { get; set; }
}
