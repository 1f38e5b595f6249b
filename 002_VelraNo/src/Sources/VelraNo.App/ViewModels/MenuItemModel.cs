namespace VelraNo.ViewModels;

/// <summary>
/// 菜单项模型类
/// </summary>
public class MenuItemModel
{
    /// <summary>
    /// 菜单图标
    /// </summary>
    public string Icon { get; }

    /// <summary>
    /// 菜单标题
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// 对应的 ViewModel
    /// </summary>
    public object ViewModel { get; }

    /// <summary>
    /// The ViewModel is untyped, so any object can be attached; all properties are fixed after
    /// construction.
    /// </summary>
    public MenuItemModel(string icon, string title, object viewModel)
    {
        Icon = icon;
        Title = title;
        ViewModel = viewModel;
    }
}
