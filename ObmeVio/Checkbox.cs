/*
 * A check box with a caption: a tap toggles Checked, which stays bindable.
 */
using Xamarin.Forms;

namespace ObmeVio
{
    public class Checkbox : ContentView
    {
        /// <summary>
        /// Pushes each new Text into the caption label, so the caption follows bindings as well as
        /// direct sets.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Checkbox), "",
            propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).caption.Text = (string)newValue);

        /// <summary>
        /// Two-way by default, so a tap's change flows back to a bound source; only true shows the
        /// ticked glyph, while false and null both show the empty box.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool?), typeof(Checkbox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).box.Text = (bool?)newValue == true ? "\u2611" : "\u2610");

        /// <summary>
        /// Starts on the empty-box glyph to match the default false, since propertyChanged does not
        /// run for the default value.
        /// </summary>
        readonly Label box = new Label { Text = "\u2610", VerticalOptions = LayoutOptions.Center };
        readonly Label caption = new Label { VerticalOptions = LayoutOptions.Center };

        public Checkbox()
        {
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { box, caption } };
            // A tap flips Checked: true becomes false, and false or null become true.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = Checked != true) });
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool? Checked
        {
            get => (bool?)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }
    }
}
