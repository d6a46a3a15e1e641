/*
 * Button that adds a Data dependency property holding path geometry, null by default, for
 * templates to draw; the static constructor sets the default style key to PathButton so a style
 * keyed by this type replaces Button's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace galreRia.Civil3D.UI
{
    public class PathButton : Button
    {
        static PathButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PathButton),
                new FrameworkPropertyMetadata(typeof(PathButton))
            );
        }

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(
                nameof(Data),
                typeof(Geometry),
                typeof(PathButton),
                new PropertyMetadata(null)
            );
    }
}
