namespace VelraNo.ModelInterfaces
{
    public interface IEditConfigViewModel
    {
        bool CanDelete { get; }
        bool CanAdd { get; }
        bool CanStart { get; }
        bool CanStop { get; }
        bool CanRefresh { get; }
        bool CanReset { get; }
        bool CanSave { get; }
    }
}
