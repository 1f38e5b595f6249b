namespace AutoUpdate.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
}
