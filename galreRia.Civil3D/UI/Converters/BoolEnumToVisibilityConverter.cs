/*
 * Turns bound values into WPF Visibility. An element is shown only when a value matches one of the
 * enum members passed as the converter parameter. In multi-binding form, some bound bool must also
 * be true. Every failing or unmatched case returns Collapsed, never Hidden.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace galreRia.Civil3D.UI.Converters
{
    public class BoolEnumToVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// The parameter must be an Enum array, such as an x:Array in XAML. For example,
        /// Mode.UpdateDataSource against {CreateDataSource, UpdateDataSource} gives Visible. Equals
        /// on a boxed enum also checks its type, so an int 1 does not match.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            var enumValues = parameter as Enum[];

            if (enumValues == null)
            {
                return Visibility.Collapsed;
            }

            return enumValues.Any(v => v.Equals(value)) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Always throws, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return Visibility.Collapsed;
            }

            // Visible only if at least one of values is true
            bool isVisible = values.OfType<bool>().Any(b => b);

            // Values that are neither bool nor enum are ignored. If no bool is present, isVisible
            // is already false and the result is Collapsed, whatever enums are bound.
            var enumValues = values.OfType<Enum>().ToList();
            var parameters = parameter as Enum[];

            // If some enum values are found to compare with parameters
            // they should also be equal to one of the parameters
            if (parameters != null && enumValues.Any())
            {
                // The enum check can only narrow the result. For example, {true,
                // Mode.CreateDataSource} with parameter {UpdateDataSource} gives Collapsed.
                isVisible = isVisible && parameters.Any(v => enumValues.Any(e => e.Equals(v)));
            }

            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
