/*
 * Code-behind for a user control that exposes one string styled property, Label, which the markup
 * can bind to and callers can set like an ordinary property.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using VelraNo.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia;

namespace VelraNo.Views.AiGatewayItems
{
    public partial class AiGatewayAllowanceView : UserControl
    {
        /// <summary>
        /// Registered as a styled property so Label works with styles and bindings; the CLR wrapper
        /// below only reads and writes this value.
        /// </summary>
        public static readonly StyledProperty<string> LabelProperty = AvaloniaProperty.Register<AiGatewayAllowanceView, string>(nameof(Label));

        public AiGatewayAllowanceView()
        {
            InitializeComponent();
        }

        public string Label
        {
            get => GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
