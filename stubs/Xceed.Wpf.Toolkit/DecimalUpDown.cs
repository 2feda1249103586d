/*
 * Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which the package registry does not
 * serve. It holds only the members AdsHelper calls: a text box that edits a nullable decimal, and
 * the toolkit's MessageBox, which hands on to the WPF one.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Value is null while the text is not a decimal number.
    /// </summary>
    public class DecimalUpDown : TextBox
    {
        public decimal? Value
        {
            get
            {
                decimal value;
                if (decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
                    return value;
                return null;
            }
            set
            {
                Text = value == null ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture);
            }
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
