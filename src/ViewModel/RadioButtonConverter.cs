/*
 * Binding converter that negates a bool in both directions, letting a control bind to the opposite
 * of a flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorsaLor.ViewModel
{
    public class RadioButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
       System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }
            // Non-bool values, including null, are returned unchanged.
            return value;          
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }
            return value;
        }
    }
}
