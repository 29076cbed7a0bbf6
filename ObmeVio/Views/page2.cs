using Xamarin.Forms;

namespace ObmeVio.Views
{
    /// <summary>
    /// The second, empty sub-page of SlidUpPanelDemo.
    /// </summary>
    public class page2 : ContentView
    {
    }
}
