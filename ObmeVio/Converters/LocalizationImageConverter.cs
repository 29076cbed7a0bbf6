/*
 * Value converter that ignores its input and picks an image by the shared localization culture:
 * en-US gives the arLocal image, any other culture the enLocal one.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObmeVio.Converters
{
    class LocalizationImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ci must be set before this binding is evaluated, since its Name is read without a
            // null check.
            if(Extensions.LocalizationExtension.Ci.Name== "en-US")
            return ImageSource.FromResource("ObmeVio.Images.arLocal.png");
            return ImageSource.FromResource("ObmeVio.Images.enLocal.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way only, so bindings through this converter must not write back.
            throw new NotImplementedException();
        }
    }
}
