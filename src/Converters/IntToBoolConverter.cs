using System;
using System.Globalization;
using Prepare_v2.ViewModels;
using Xamarin.Forms;

namespace Prepare_v2.Converters
{
    /// <summary>
    /// Settings.ShowItems (a PickerItems value) to the visibility of the "shift" or "table" label.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var showItems = (PickerItems)System.Convert.ToInt32(value);
            return showItems == PickerItems.Both || showItems == ((string)parameter == "shift" ? PickerItems.Shift : PickerItems.Table);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
