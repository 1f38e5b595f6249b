/*
 * Five dialog outcomes; None is zero, the default for an unset value.
 */
namespace VelraNo.ViewModels
{
    public enum DialogResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
    }
}
