using Xamarin.Forms;

namespace ObmeVio.Models
{
    /// <summary>
    /// The app's text box; on Android every Entry gets CustomEntryRenderer's styling.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
