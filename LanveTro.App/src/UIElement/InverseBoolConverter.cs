using System;
using System.Globalization;
using Xamarin.Forms;

namespace LanveTro.App.UIElement
{
    /// <summary>
    /// Shows a view while a flag is false.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);
    }
}
