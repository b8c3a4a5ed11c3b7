using System;
using Xamarin.Forms;

namespace Prepare_v2.Controls
{
    public class CustomStackLayout : StackLayout
    {
        public static readonly BindableProperty ShowMoreButtonProperty = BindableProperty.Create(
            "ShowMoreButton",
            typeof(bool),
            typeof(CustomStackLayout));

        /// <summary>
        /// Stored in ShowMoreButtonProperty, so SetValue or a binding to it reaches this value.
        /// </summary>
        public bool ShowMoreButton
        {
            get
            {
                return (bool)GetValue(ShowMoreButtonProperty);
            }
            set
            {
                SetValue(ShowMoreButtonProperty, value);
            }
        }

        public double ItemsHeight;

        public CustomStackLayout()
        {
            ItemsHeight = 0;
            this.Spacing = 0;
            SizeChanged += CustomStackLayout_SizeChanged;
        }

        private void CustomStackLayout_SizeChanged(object sender, EventArgs e)
        {
            // These casts assume this layout sits directly in a Grid inside a Frame; any other
            // nesting throws at the first size change.
            CustomStackLayout sl = (CustomStackLayout)sender;
            Grid grid = (Grid)sl.Parent;
            Frame frame = (Frame)grid.Parent;

            // Once the layout grows to within 145 of the card frame's height the flag is raised;
            // shrinking below that clears it again.
            if (sl.Height >= frame.Height - 145)
            {
                ShowMoreButton = true;
            }
            else
                ShowMoreButton = false;
        }
    }
}
