using Avalonia.Controls;

namespace VelraNo.Controls
{
    /// <summary>
    /// SvgButton
    /// </summary>
    public class SvgButton : Button
    {
    }
}
