/*
 * Builds the row layout for a ticket list in code instead of XAML. CreateTicketItemTemplate
 * returns a DataTemplate whose factory makes a new three-row, three-column Grid for each item.
 * Most bindings resolve against the ticket item itself. The tap command and the bullet visibility
 * go through TemplateBinding to the templated parent's BindingContext, so one view model drives
 * every row. CreateStrikethroughTrigger and GetAppResource are small helpers the factory calls as
 * it builds each row.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Prism.Ioc;
using Prepare_v2.Views;
using Prepare_v2.ViewModels;
using Prism.DryIoc;
using Prepare_v2.Converters;
using Xamarin.Essentials;
using Prepare_v2.Helpers;
using Prepare_v2.Services;

namespace Prepare_v2
{
    public partial class App : PrismApplication
    {
        #region ---- Templates ----
        public static DataTemplate CreateTicketItemTemplate()
        {
            // The lambda runs once per realized cell, so every row gets its own controls, triggers
            // and gesture recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(0, 5)
                };
                // Auto heights let the preference and comment rows collapse when their labels are
                // hidden.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tap = new TapGestureRecognizer();
                // The command comes from the parent's context rather than the item, and "." passes
                // the tapped ticket item as the parameter.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new TemplateBinding("BindingContext.SelectTicketItemCommand"));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tap);

                // These two triggers set the row background from the item's Selected value: green
                // when it matches "true", transparent when it matches "false".
                var selectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("Selected"), Value = "true" };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#42f5a4") });
                grid.Triggers.Add(selectedTrigger);

                var notSelectedTrigger = new DataTrigger(typeof(Grid)) { Binding = new Binding("Selected"), Value = "false" };
                notSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
                grid.Triggers.Add(notSelectedTrigger);

                var bullet = new Ellipse
                {
                    Stroke = new SolidColorBrush(Color.Black),
                    StrokeThickness = 1,
                    WidthRequest = 30,
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center
                };
                bullet.SetBinding(Shape.FillProperty, new Binding("BulletColor"));
                // This binding reads the parent context, so the bullet is shown or hidden for all
                // rows together, while its fill comes from each item.
                bullet.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("BindingContext.BulletVisibility"));
                grid.Children.Add(bullet, 0, 0);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("GetName"));
                nameLabel.Style = (Style)GetAppResource("LabelTextColor");
                nameLabel.FontAttributes = FontAttributes.Bold;
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                nameLabel.Triggers.Add(CreateStrikethroughTrigger("TicketPost.Done"));
                // A cancelled ticket gets the same strikethrough as a done one, plus the SimpleRed
                // color.
                var canceledTrigger = CreateStrikethroughTrigger("TicketPost.Canceled");
                canceledTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetAppResource("SimpleRed") });
                nameLabel.Triggers.Add(canceledTrigger);
                grid.Children.Add(nameLabel, 1, 0);

                var quantityLabel = new Label();
                // For example, a TotalQuantity of 3 shows as "+3".
                quantityLabel.SetBinding(Label.TextProperty, new Binding("TotalQuantity", stringFormat: "+{0}"));
                quantityLabel.TextColor = (Color)GetAppResource("SimpleDarkGreen");
                quantityLabel.Style = (Style)GetAppResource("LabelTextColor");
                quantityLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                quantityLabel.VerticalTextAlignment = TextAlignment.Center;
                // Hides the quantity when it equals "0", so rows with nothing to add show no "+0".
                var noQuantityTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("TotalQuantity"), Value = "0" };
                noQuantityTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                quantityLabel.Triggers.Add(noQuantityTrigger);
                grid.Children.Add(quantityLabel, 2, 0);

                var preferencesLabel = new Label();
                preferencesLabel.SetBinding(Label.TextProperty, new Binding("GetPreferencesList"));
                preferencesLabel.Style = (Style)GetAppResource("LabelTextColor");
                preferencesLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPreferences"));
                preferencesLabel.Triggers.Add(CreateStrikethroughTrigger("TicketPost.Done"));
                // Preferences go in row 1 and the comment in row 2, both under the name column.
                // Their visibility follows HasPreferences and HasComment.
                grid.Children.Add(preferencesLabel, 1, 1);

                var commentLabel = new Label();
                commentLabel.SetBinding(Label.TextProperty, new Binding("Comment"));
                commentLabel.Style = (Style)GetAppResource("LabelTextColor");
                commentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasComment"));
                commentLabel.Triggers.Add(CreateStrikethroughTrigger("TicketPost.Done"));
                grid.Children.Add(commentLabel, 1, 2);

                return grid;
            });
        }

        /// <summary>
        /// Makes a new trigger for each call, so each label gets its own instance. It applies
        /// strikethrough when the bound value at path matches "True". Callers can add more setters,
        /// as the cancelled trigger does.
        /// </summary>
        private static DataTrigger CreateStrikethroughTrigger(string path)
        {
            var trigger = new DataTrigger(typeof(Label)) { Binding = new Binding(path), Value = "True" };
            trigger.Setters.Add(new Setter { Property = Label.TextDecorationsProperty, Value = TextDecorations.Strikethrough });
            return trigger;
        }

        private static object GetAppResource(string key)
        {
            // The resource is read once, when each cell is built. The callers cast the result to
            // Style or Color, so a key holding a value of another type fails at that cast.
            return Application.Current.Resources[key];
        }
        #endregion
    }

    
}
