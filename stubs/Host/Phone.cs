// Stand-in for the phone's screen and touch: shows Prepare_v2.App as numbered text and acts on text commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public class Phone
    {
        static Phone current;
        static readonly Dictionary<Color, string> colorNames = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.FieldType == typeof(Color)).GroupBy(f => (Color)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name);
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> realized = new();

        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        List<object> targets = new List<object>();
        Page shownMain, shownPage;

        public Application App { get; private set; }

        public Page Page => Invoke(() => CurrentPage());

        public AlertArguments Alert => Invoke(() => alerts.FirstOrDefault());

        public void Start()
        {
            Forms.Init();
            Invoke(() =>
            {
                if (current == null)
                {
                    // Alerts are caught from the message a Page sends for DisplayAlert and are
                    // held until a text command answers them, instead of being shown by a
                    // platform.
                    MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Phone), Page.AlertSignalName, (page, args) => current.alerts.Add(args));
                }
                current = this;
                App = new Prepare_v2.App();
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    try
                    {
                        Render(new List<object>());
                    }
                    catch (Exception)
                    {
                    }
                    return current == this;
                });
                return 0;
            });
        }

        public string Screen()
        {
            for (var i = 0; ; i++)
            {
                try
                {
                    return Invoke(() =>
                    {
                        var found = new List<object>();
                        var screen = Render(found);
                        targets = found;
                        return screen;
                    });
                }
                catch (Exception) when (i < 20)
                {
                    Thread.Sleep(20);
                }
            }
        }

        public bool WaitFor(Func<string, bool> condition, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition(Screen()))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public string Send(string line) => Invoke(() => Do(line.Trim()));

        static T Invoke<T>(Func<T> func) => Forms.Invoke(func);

        Page CurrentPage()
        {
            var page = App?.MainPage;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }

        string Do(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var command = words.FirstOrDefault()?.ToLowerInvariant();
            if (alerts.Count > 0)
            {
                var alert = alerts[0];
                if (command != "ok" && command != "yes" && command != "no")
                {
                    return "answer the alert: ok, yes or no";
                }
                alerts.RemoveAt(0);
                // "no", or any answer to an alert with only a cancel button, gives false, as
                // pressing cancel would; "ok" or "yes" on a two-button alert gives true.
                alert.SetResult(command != "no" && alert.Accept != null);
                return null;
            }
            if (command == "size" && words.Length == 3 && double.TryParse(words[1], out var w) && double.TryParse(words[2], out var h))
            {
                Forms.SetSize(w, h);
                App.MainPage?.Layout(new Rectangle(0, 0, w, h));
                return null;
            }
            if (command == "net" && words.Length == 2)
            {
                Xamarin.Essentials.Connectivity.SetNetwork(words[1] == "on");
                return null;
            }
            if (words.Length < 2 || !int.TryParse(words[1], out var n) || n < 1 || n > targets.Count)
            {
                return "commands: tap N, type N text, toggle N, pick N index, size W H, net off|on, quit";
            }
            var target = targets[n - 1];
            var arg = words.Length > 2 ? words[2] : "";
            switch (command, target)
            {
                case ("tap", Button b):
                    if (!b.IsEnabled)
                    {
                        return "disabled";
                    }
                    b.SendClicked();
                    break;
                case ("tap", ToolbarItem t):
                    ((IMenuItemController)t).Activate();
                    break;
                case ("tap", View v):
                    foreach (var tap in v.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        tap.SendTapped(v);
                    }
                    break;
                case ("type", Entry e):
                    e.Text = arg;
                    break;
                case ("toggle", Switch s):
                    s.IsToggled = !s.IsToggled;
                    break;
                case ("pick", Picker p) when int.TryParse(arg, out var index):
                    p.SelectedIndex = index;
                    break;
                default:
                    return $"cannot {command} {n}";
            }
            return null;
        }

        string Render(List<object> found)
        {
            var main = App?.MainPage;
            var page = CurrentPage();
            // Appearing and disappearing are sent here when the shown page changes, which a
            // platform does itself during navigation.
            if (main != shownMain)
            {
                shownMain?.SendDisappearing();
                main?.SendAppearing();
            }
            else if (page != shownPage)
            {
                shownPage?.SendDisappearing();
                page?.SendAppearing();
            }
            shownMain = main;
            shownPage = page;
            var sb = new StringBuilder();
            if (page == null)
            {
                return "(no page)\n";
            }
            // Marks every element as platform-enabled so that measuring and layout run without
            // native renderers.
            Enable(main);
            if (main.Bounds.Size != Forms.ScreenSize)
            {
                main.Layout(new Rectangle(Point.Zero, Forms.ScreenSize));
            }
            sb.Append("== ").Append(page.Title).Append(" ==").Append(Background(page)).Append('\n');
            foreach (var item in page.ToolbarItems)
            {
                found.Add(item);
                sb.Append(found.Count).Append(") <").Append(item.Text).Append(item.IsEnabled ? "" : " (disabled)").Append(">  ");
            }
            if (page.ToolbarItems.Count > 0)
            {
                sb.Length -= 2;
                sb.Append('\n');
            }
            Walk(page, 0, sb, found);
            foreach (var alert in alerts)
            {
                sb.Append("ALERT ").Append(alert.Title).Append(": ").Append(alert.Message).Append("  [")
                    .Append(alert.Accept == null ? alert.Cancel : alert.Accept + "] [" + alert.Cancel).Append("]\n");
            }
            return sb.ToString();
        }

        static void Enable(Element element)
        {
            if (element is VisualElement v)
            {
                v.IsPlatformEnabled = true;
                v.IsNativeStateConsistent = true;
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        void Walk(Element element, int depth, StringBuilder sb, List<object> found)
        {
            if (element is VisualElement v && (!v.IsVisible || v.Opacity == 0))
            {
                return;
            }
            string line = element switch
            {
                Label l => Decorate(l),
                Button b => "[" + b.Text + (b.IsEnabled ? "" : " (disabled)") + "]",
                Entry e => "entry \"" + e.Text + "\"" + (string.IsNullOrEmpty(e.Placeholder) ? "" : " (" + e.Placeholder + ")"),
                Switch s => "switch " + (s.IsToggled ? "on" : "off"),
                Picker p => "picker \"" + p.SelectedItem + "\" of " + string.Join(", ", p.Items),
                Frame f when f.BackgroundColor != Color.Default => "frame " + Name(f.BackgroundColor),
                BoxView box => "box " + Name(box.Color),
                Xamarin.Forms.Shapes.Shape shape => "bullet " + (shape.Fill is SolidColorBrush brush ? Name(brush.Color) : ""),
                ActivityIndicator a => a.IsRunning ? "(busy)" : null,
                _ => null
            };
            var tappable = element is Button || element is Entry || element is Switch || element is Picker
                || element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            if (tappable || line != null)
            {
                sb.Append(' ', depth * 2);
                if (tappable)
                {
                    found.Add(element);
                    sb.Append(found.Count).Append(") ");
                }
                sb.Append(line ?? "row" + Background((View)element) + ":").Append('\n');
                depth++;
            }
            if (element is ItemsView items)
            {
                foreach (var card in Realize(items))
                {
                    sb.Append(' ', depth * 2).Append("card:\n");
                    Walk(card, depth + 1, sb, found);
                }
                return;
            }
            foreach (var child in element.LogicalChildren.ToList())
            {
                Walk(child, depth, sb, found);
            }
        }

        static List<Element> Realize(ItemsView view)
        {
            // Each card is built once from the item template and cached by item reference, and
            // every item is laid out with no virtualization. Cards of items no longer in the
            // source are removed from the logical tree.
            var cache = realized.GetValue(view, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var gone in cache.Keys.Except(source, ReferenceEqualityComparer.Instance).ToList())
            {
                view.RemoveLogicalChild(cache[gone]);
                cache.Remove(gone);
            }
            var horizontal = (view as StructuredItemsView)?.ItemsLayout is ItemsLayout { Orientation: ItemsLayoutOrientation.Horizontal };
            var width = view.Width > 0 ? view.Width : Forms.ScreenSize.Width;
            var height = view.Height > 0 ? view.Height : Forms.ScreenSize.Height;
            double offset = 0;
            var result = new List<Element>();
            foreach (var item in source)
            {
                if (!cache.TryGetValue(item, out var card))
                {
                    var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                    card = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                    card.BindingContext = item;
                    view.AddLogicalChild(card);
                    cache[item] = card;
                }
                Enable(card);
                // In a vertical list each card gets the full width and its measured height, so
                // cards 50 and 80 high are placed at offsets 0 and 50.
                var size = horizontal ? card.Measure(double.PositiveInfinity, height, MeasureFlags.IncludeMargins).Request
                    : card.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
                var bounds = horizontal ? new Rectangle(offset, 0, size.Width, height) : new Rectangle(0, offset, width, size.Height);
                offset += horizontal ? size.Width : size.Height;
                if (card.Bounds != bounds)
                {
                    card.Layout(bounds);
                }
                result.Add(card);
            }
            return result;
        }

        static string Decorate(Label label)
        {
            var text = label.Text ?? label.FormattedText?.ToString();
            if (label.TextDecorations.HasFlag(TextDecorations.Strikethrough))
            {
                text = "~" + text + "~";
            }
            var color = label.TextColor;
            return "\"" + text + "\"" + (color == Color.Default || color == Color.Black ? "" : " (" + Name(color) + ")")
                + Background(label);
        }

        static string Background(VisualElement view) =>
            view.BackgroundColor == Color.Default || view.BackgroundColor == Color.Transparent ? "" : " on " + Name(view.BackgroundColor);

        static string Name(Color color) => colorNames.TryGetValue(color, out var name) ? name
            : color.A == 1 ? "#" + color.ToHex().Substring(3) : color.ToHex();
    }
}
