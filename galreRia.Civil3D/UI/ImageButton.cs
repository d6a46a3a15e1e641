/*
 * Button that adds an Image dependency property, null by default, for styles and templates to bind
 * to; the static constructor sets the default style key to ImageButton so a style keyed by this
 * type replaces Button's.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace galreRia.Civil3D.UI
{
    public class ImageButton : Button
    {
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ImageButton),
                new FrameworkPropertyMetadata(typeof(ImageButton))
            );
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(
                nameof(Image),
                typeof(ImageSource),
                typeof(ImageButton),
                new PropertyMetadata(null)
            );
    }
}
