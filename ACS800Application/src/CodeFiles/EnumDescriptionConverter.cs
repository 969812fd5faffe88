using ACS800Library.CodeFiles;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ACS800Application.CodeFiles
{
    /// <summary>
    /// Shows an enum member by the text of its Description attribute
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : value.DescriptionAttr();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
