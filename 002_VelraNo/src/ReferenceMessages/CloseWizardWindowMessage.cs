/*
 * Message with no data beyond a weak, non-owning reference to its sender.
 */
namespace VelraNo.ReferenceMessages
{
    public class CloseWizardWindowMessage
    {
        public WeakReference Sender { get; set; }
    }
}
