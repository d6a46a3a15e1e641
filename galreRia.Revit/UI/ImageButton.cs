/*
 * A WPF Button with an Image dependency property, defaulting to null, that a style can bind to.
 * The static constructor overrides DefaultStyleKey, so WPF looks up a theme style keyed by
 * ImageButton instead of using the plain Button style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace galreRia.Revit.UI
{
	public class ImageButton : Button
	{
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
			"Image", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(default(ImageSource)));

		public ImageSource Image
		{
			get => (ImageSource)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}

		static ImageButton()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton),
				new FrameworkPropertyMetadata(typeof(ImageButton)));
		}
	}
}
