/*
 * Replaces the Android renderer for every Xamarin.Forms Entry in the app. Once the native EditText
 * exists, it removes the underline background, sets the password text variation and makes the hint
 * dark grey. It also swaps the cursor drawable by writing TextView's non-public mCursorDrawableRes
 * field through JNI.
 */
using System;
using Android.Content;
using Android.Runtime;
using ObmeVio.Droid.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]
namespace ObmeVio.Droid.Models
{
    public class CustomEntryRenderer : EntryRenderer
    {
     
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is null until the native view is created, so all styling waits for it.
            if (Control != null)
            {
                // UnderLine color remove
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);

                //Password InputType
                Control.SetRawInputType(Android.Text.InputTypes.TextVariationPassword);

                //Placeholder Color
                Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.DarkGray));
                IntPtr textViewClass = JNIEnv.FindClass(typeof(Android.Widget.TextView));
                // Looks the field up by name with the int signature "I", so this depends on that
                // field existing in the device's TextView class.
                IntPtr mCursorDrawableResProperty = JNIEnv.GetFieldID(textViewClass, "mCursorDrawableRes", "I");
                JNIEnv.SetField(Control.Handle, mCursorDrawableResProperty, Resource.Drawable.my_cursor);
                JNIEnv.DeleteGlobalRef(textViewClass);
            }
        }
    }
}
