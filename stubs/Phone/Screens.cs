// Stand-in for the phone's display: a page as text, one line a visible control (its x:Name and text or value), the rows
// of its lists as Forms realises their cells, as a renderer would draw them.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace PhoneStandIn
{
    static class Screens
    {
        /// <summary>The page in front inside a NavigationPage / TabbedPage.</summary>
        public static Page Shown(Page page) => page switch
        {
            NavigationPage navigation => Shown(navigation.CurrentPage),
            TabbedPage tabbed => Shown(tabbed.CurrentPage),
            FlyoutPage flyout => Shown(flyout.Detail),
            _ => page,
        };

        /// <summary>Visible views with their x:Name (null when they have none), in screen order.</summary>
        public static IEnumerable<(string Name, View View)> Named(Page page, bool hidden = false)
        {
            var names = new Dictionary<Element, string>();
            var views = new List<View>();
            Walk(page, names, views, hidden);
            return views.Select(v => (names.TryGetValue(v, out var n) ? n : null, v));
        }

        static void Walk(Element element, Dictionary<Element, string> names, List<View> views, bool hidden = false)
        {
            // x:Name fields that XamlG generates in the page and in the app's own controls.
            if (element.GetType().Assembly != typeof(Element).Assembly)
                for (var type = element.GetType(); type != null && type != typeof(Element); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                        if (field.GetValue(element) is Element named && !names.ContainsKey(named))
                            names[named] = field.Name;
            if (element is VisualElement visual && !visual.IsVisible && !hidden)
                return;
            if (element is View view)
            {
                views.Add(view);
                // A control without an x:Name goes by the property its value is bound to, else by its tap handler.
                if (!names.ContainsKey(view) && (BoundPath(view) is string path && path != "." ? path : HandlerName(view)) is string name)
                    names[view] = name;
            }
            if (element is ListView)
                return;
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, names, views, hidden);
        }

        static readonly MethodInfo GetContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic);

        static string BoundPath(View view)
        {
            var property = view switch
            {
                ListView _ => ListView.ItemsSourceProperty,
                Switch _ => Switch.IsToggledProperty,
                CheckBox _ => CheckBox.IsCheckedProperty,
                Entry _ => Entry.TextProperty,
                TimePicker _ => TimePicker.TimeProperty,
                Picker _ => Picker.SelectedItemProperty,
                Slider _ => Slider.ValueProperty,
                _ => null,
            };
            var context = property == null ? null : GetContext.Invoke(view, new object[] { property });
            return (context?.GetType().GetField("Binding")?.GetValue(context) as Binding)?.Path;
        }

        /// <summary>The page's method that a list's row tap or a tap gesture calls, without its event part:
        /// ItemList_OnItemTapped names the list ItemList.</summary>
        static string HandlerName(View view)
        {
            var handler = view is ListView
                ? typeof(ListView).GetField("ItemTapped", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(view) as System.Delegate
                : view.GestureRecognizers.OfType<TapGestureRecognizer>().Select(tap => typeof(TapGestureRecognizer)
                    .GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(tap) as System.Delegate).FirstOrDefault(d => d != null);
            string method = handler?.GetInvocationList()[0].Method.Name;
            if (method == null || method.Contains('<'))
                return null;
            return method.IndexOf('_') > 0 ? method.Substring(0, method.IndexOf('_')) : method;
        }

        public static void Print(Page page, StringBuilder text)
        {
            text.AppendLine($"{page.GetType().Name} \"{page.Title}\"");
            foreach (var (name, view) in Named(page))
            {
                var shown = Describe(view, name != null || view.GestureRecognizers.Count > 0 || view is Image && Tappable(view) != null);
                if (shown == null)
                    continue;
                text.AppendLine("  " + (name == null ? "" : name + ": ") + shown + (view.IsEnabled ? "" : " (disabled)"));
                if (view is ListView list)
                    Rows(list, text);
            }
        }

        static void Rows(ListView list, StringBuilder text)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // Every row in the list's templated items is printed, including rows a screen could
            // not show at once. On Android, Forms creates cells only for the rows that are
            // scrolled into view.
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                var parts = cell switch
                {
                    ViewCell viewCell => Named(viewCell.View).Select(v => Describe(v.View, true)).Where(s => s != null && s != "[tap]"),
                    TextCell textCell => new[] { textCell.Text, textCell.Detail },
                    _ => new[] { cell.BindingContext?.ToString() },
                };
                text.AppendLine($"    [{i}] " + string.Join(" | ", parts.Where(s => !string.IsNullOrEmpty(s))));
            }
        }

        public static IEnumerable<(string Name, View View)> Named(View root)
        {
            var names = new Dictionary<Element, string>();
            var views = new List<View>();
            Walk(root, names, views);
            return views.Select(v => ((string)null, v));
        }

        /// <summary>A control as the user sees it; null for what shows nothing by itself (layouts, decorations).</summary>
        static string Describe(View view, bool always) => view switch
        {
            Label label => label.Text ?? label.FormattedText?.ToString(),
            Button button => "[" + button.Text + "]",
            Entry entry => "entry \"" + entry.Text + "\"" + (string.IsNullOrEmpty(entry.Text) ? " (" + entry.Placeholder + ")" : ""),
            Editor editor => "editor \"" + editor.Text + "\"",
            Switch sw => "switch " + (sw.IsToggled ? "on" : "off"),
            CheckBox box => "checkbox " + (box.IsChecked ? "on" : "off"),
            Slider slider => $"slider {slider.Value} ({slider.Minimum}-{slider.Maximum})",
            Stepper stepper => $"stepper {stepper.Value}",
            Picker picker => $"picker {picker.SelectedIndex}: {picker.SelectedItem} ({picker.Title}; {picker.Items.Count} items)",
            DatePicker date => "date " + date.Date.ToString("yyyy-MM-dd"),
            TimePicker time => "time " + time.Time,
            ListView list => $"list ({((ITemplatedItemsView<Cell>)list).TemplatedItems.Count} rows)",
            ActivityIndicator busy => busy.IsRunning ? "(busy)" : null,
            WebView web => "web " + (web.Source as UrlWebViewSource)?.Url,
            Image image when always => "image " + (image.Source as FileImageSource)?.File,
            _ when view.GestureRecognizers.OfType<PanGestureRecognizer>().Any() => "[slide]",
            ImageButton imageButton => "[image " + (imageButton.Source as FileImageSource)?.File + "]",
            Xamarin.Forms.Maps.Map map => "map at " + Place(map.VisibleRegion?.Center)
                + string.Concat(map.MapElements.OfType<Xamarin.Forms.Maps.Circle>().Select(c => $", circle {c.Radius.Meters:0} m around " + Place(c.Center)))
                + string.Concat(map.Pins.Select(pin => ", pin " + pin.Label + " " + Place(pin.Position))),
            _ => always && Tappable(view) != null ? "[tap]" : null,
        };

        static string Place(Xamarin.Forms.Maps.Position? p) =>
            p == null ? "-" : p.Value.Latitude.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture) + ","
                + p.Value.Longitude.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>Lays the page out on the phone's screen (what the platform does before it draws).</summary>
        public static void Layout(Page page)
        {
            Headless.AttachTree(page);
            page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
        }

        /// <summary>What a finger on the view taps: the view or the nearest view around it with a tap gesture.</summary>
        public static View Tappable(View view)
        {
            for (Element e = view; e != null; e = e.Parent)
                if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return v;
            return null;
        }
    }
}
