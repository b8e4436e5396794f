using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VallaLia.Helpers
{
    /// <summary>
    /// Convert the false/true value of the control binded value to the Visibility value
    /// Collapsed if the binded value is false, Visible otherwise
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        #region Public Methods
        /// <summary>
        /// Converts a boolean value to Visible when true, Collapsed otherwise
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, as from an unset binding, collapses the control.
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // Only a real bool can make the control visible. Any other type collapses it.
            if (value is bool originalValue)
            {
                // If the false/true value of the control binded value is false, collapse it. Otherwise make it visible
                return originalValue ? Visibility.Visible : Visibility.Collapsed;
            }

            // If the binded value is not boolean, collapse the control
            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only. A two-way binding that writes back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
