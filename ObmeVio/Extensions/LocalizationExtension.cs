/*
 * XAML markup extension that uses Text as a key into the embedded resource set and returns the
 * string for the shared culture Ci; null Text returns null.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Extensions
{

	[ContentProperty("Text")]
	internal class LocalizationExtension : IMarkupExtension
	{
		const string ResourceId = "ObmeVio.Resources.ObmeViosResources";

		public string Text { get; set; }

		public static CultureInfo Ci { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)

		{
			if (Text == null)

			{

				return null;

			}

			ResourceManager resmgr = new ResourceManager(ResourceId, typeof(LocalizationExtension).GetTypeInfo().Assembly);
			// With Ci null the current UI culture is used, and a missing key returns null.
			var translation = resmgr.GetString(Text, Ci);
			return translation;

		}

	}
}
