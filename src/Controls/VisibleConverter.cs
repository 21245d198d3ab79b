/*
 * Maps any binding value to Visible or Collapsed by checking its type in a fixed order, with "!"
 * negating the result; it is one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalviTra
{
    /// <summary>
    /// 绑定值转可见性：true、非空字符串、非零数字、非空对象为可见，否则折叠；参数 "!" 取反
    /// </summary>
    public class VisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible;
            if (value is bool b)
            {
                visible = b;
            }
            else if (value is string s)
            {
                visible = !string.IsNullOrEmpty(s);
            }
            else if (value is IConvertible number)
            {
                visible = number.ToDouble(culture) != 0;
            }
            else
            {
                visible = value != null;
            }
            // Only the exact string "!" negates; any other parameter is ignored.
            if ("!".Equals(parameter))
            {
                visible = !visible;
            }
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
