using System;
using Xamarin.Forms;

namespace ObmeVio.Views
{
    /// <summary>
    /// One menu entry; an entry with no target of its own opens MasterDetailPage1Detail.
    /// </summary>
    public class MasterDetailPage1MenuItem
    {
        public MasterDetailPage1MenuItem()
        {
            TargetType = typeof(MasterDetailPage1Detail);
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public ImageSource Icon_Image { get; set; }
        public Type TargetType { get; set; }
    }
}
