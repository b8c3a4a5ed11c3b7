/*
 * Builds, once, a shared template that creates one ticket-list row per item in code. Each row is a
 * 3×3 grid with a bullet, name and quantity on the first row and preferences and comment below.
 * Per-item values come from bindings on the row's item, while the tap command and bullet
 * visibility come from the templated parent's BindingContext. Selection colors, strikethrough and
 * the hidden zero quantity all come from triggers.
 */
using Prepare_v2.Helpers;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prepare_v2.Services;
using Prepare_v2.ViewModels;
using Prepare_v2.Views;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using System;
using Prepare_v2.Controls;

namespace Prepare_v2
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The factory runs for each row the template creates, so every row gets its own grid,
        /// triggers and gesture recognizer; only the template itself is shared.
        /// </summary>
        internal static DataTemplate TicketItemTemplate { get; } = new DataTemplate(CreateTicketItemView);

        // Row of a ticket list: bullet, name, quantity, preferences and comment
        private static object CreateTicketItemView()
        {
            // Application.Current must already be set, and the dictionary must hold
            // LabelTextColor, SimpleRed and SimpleDarkGreen; a missing key makes the indexer throw
            // when a row is built.
            var resources = Application.Current.Resources;

            // Column 0 sizes to the bullet, column 2 sizes to the quantity, and the star column 1
            // takes the remaining width for the text labels.
            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(0, 5, 0, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var tap = new TapGestureRecognizer();
            // A TemplateBinding resolves against the templated parent rather than the row's item,
            // so the command comes from the list owner's context.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new TemplateBinding("BindingContext.SelectTicketItemCommand"));
            // The parameter binds to the row's item itself, so the command learns which item was
            // tapped.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tap);

            // The selected and unselected triggers compare Selected with the strings "true" and
            // "false" and switch the background between the highlight color and transparent.
            var selectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("Selected"), Value = "true" };
            selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#42f5a4") });
            grid.Triggers.Add(selectedTrigger);

            var unselectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("Selected"), Value = "false" };
            unselectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            grid.Triggers.Add(unselectedTrigger);

            var bullet = new Ellipse
            {
                Stroke = new SolidColorBrush(Color.Black),
                StrokeThickness = 1,
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            bullet.SetBinding(Shape.FillProperty, new Binding("BulletColor"));
            // Visibility comes from the parent context, so one value shows or hides the bullets of
            // every row together.
            bullet.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("BindingContext.BulletVisibility"));
            grid.Children.Add(bullet, 0, 0);

            var nameLabel = new Label
            {
                Style = (Style)resources["LabelTextColor"],
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("GetName"));
            nameLabel.Triggers.Add(CreateStrikethroughTrigger("TicketPost.Done"));
            var canceledTrigger = CreateStrikethroughTrigger("TicketPost.Canceled");
            // Adding a setter to the trigger from CreateStrikethroughTrigger makes the red text
            // color apply under that same trigger's condition.
            canceledTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = resources["SimpleRed"] });
            nameLabel.Triggers.Add(canceledTrigger);
            grid.Children.Add(nameLabel, 1, 0);

            var quantityLabel = new Label
            {
                TextColor = (Color)resources["SimpleDarkGreen"],
                Style = (Style)resources["LabelTextColor"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            // For example, a TotalQuantity of 3 shows "+3".
            quantityLabel.SetBinding(Label.TextProperty, new Binding("TotalQuantity", stringFormat: "+{0}"));
            // When TotalQuantity matches "0", the label is hidden instead of showing "+0".
            var noQuantityTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("TotalQuantity"), Value = "0" };
            noQuantityTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            quantityLabel.Triggers.Add(noQuantityTrigger);
            grid.Children.Add(quantityLabel, 2, 0);

            var preferencesLabel = new Label { Style = (Style)resources["LabelTextColor"] };
            preferencesLabel.SetBinding(Label.TextProperty, new Binding("GetPreferencesList"));
            // Shown only when the item reports HasPreferences; the comment label follows
            // HasComment the same way.
            preferencesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPreferences"));
            preferencesLabel.Triggers.Add(CreateStrikethroughTrigger("TicketPost.Done"));
            grid.Children.Add(preferencesLabel, 1, 1);

            var commentLabel = new Label { Style = (Style)resources["LabelTextColor"] };
            commentLabel.SetBinding(Label.TextProperty, new Binding("Comment"));
            commentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasComment"));
            commentLabel.Triggers.Add(CreateStrikethroughTrigger("TicketPost.Done"));
            grid.Children.Add(commentLabel, 1, 2);

            return grid;
        }
    }
}
