// Stand-in for the phone's screen and touch: launches the app's MainLauncher activity as Android
// does, lays the page in front out at the display size, prints the screen as text (every visible
// text numbered; [n] can be tapped or set, (n) is only text) with the dialogs on it and what the
// stand-ins did, and takes typed commands. Only what the app's screens need.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Gms.Ads;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Ellipse = Xamarin.Forms.Shapes.Ellipse;
using Line = Xamarin.Forms.Shapes.Line;
using Host = StandIn.Host;

namespace StandIn.Device
{
    public sealed class StandInDevice
    {
        public const string Help =
            "tap N | swipe [N] up|down | pick N CHOICE | toggle N | slide N VALUE | answer CHOICE | back | sleep | resume | wait SECONDS | screen | quit"
            + " ([n] can be tapped or set, (n) is text only, ~text~ is greyed out, ◯ a marked field, ╵ ╷ a link up or down)";

        sealed class Item
        {
            public string Text;
            public VisualElement Element;
            public VisualElement Target;
            public Rectangle Bounds;
            public int Order;
            public int Number;
        }

        readonly Assembly _app;
        readonly string _dataDir;
        List<Item> _items = new List<Item>();

        /// <summary>A device with the given app installed, keeping its data in the folder.</summary>
        public StandInDevice(Assembly app, string dataDir)
        {
            _app = app;
            _dataDir = dataDir;
        }

        public double Width => Host.WidthPixels / Host.Density;
        public double Height => Host.HeightPixels / Host.Density;

        /// <summary>Starts the app in a new process, as the launcher icon does.</summary>
        public string Launch()
        {
            Host.StartProcess(_dataDir);
            FormsHost.Reset();
            Type launcher = _app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Host.StartActivity(launcher);
            Host.Pump();
            return Report();
        }

        /// <summary>Runs one typed command; returns what the stand-ins did and the screen.</summary>
        public string Do(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return Report();
            }
            string error = Run(words[0].ToLowerInvariant(), words.Skip(1).ToArray());
            Host.Pump();
            return error != null ? $"? {error}\n" : Report();
        }

        /// <summary>The screen's texts as they are now, numbered as printed.</summary>
        public string[] Texts => _items.Select(i => i.Text).ToArray();

        /// <summary>The number of the first item on screen whose text is or contains the given
        /// one, or 0.</summary>
        public int Find(string text)
        {
            Item item = _items.FirstOrDefault(i => i.Text == text) ?? _items.FirstOrDefault(i => i.Text.Contains(text));
            return item?.Number ?? 0;
        }

        string Run(string verb, string[] args)
        {
            switch (verb)
            {
                case "tap":
                    return WithItem(args, item => Tap(item));
                case "toggle":
                    return WithItem(args, item => item.Element is Switch s ? Set(() => s.IsToggled = !s.IsToggled) : "not a switch");
                case "slide":
                    // Sets Value directly without any drag, so the slider's DragStarted and
                    // DragCompleted events are never raised, unlike a touch on a Xamarin.Forms
                    // slider.
                    return WithItem(args, item => item.Element is Slider s && args.Length > 1 && double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double v)
                        ? Set(() => s.Value = v) : "slide N VALUE on a slider");
                case "pick":
                    return WithItem(args, item => Pick(item, args.Length > 1 ? args[1] : null));
                case "swipe":
                    return Swipe(args);
                case "answer":
                    return Answer(string.Join(" ", args));
                case "back":
                    Host.Back();
                    return null;
                case "sleep":
                    Host.Sleep();
                    return null;
                case "resume":
                    Host.Resume();
                    return null;
                case "wait":
                    if (args.Length == 0 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                    {
                        return "wait SECONDS";
                    }
                    Host.Advance(TimeSpan.FromSeconds(seconds));
                    return null;
                case "screen":
                    return null;
                default:
                    return $"unknown command; {Help}";
            }
        }

        static string Set(Action action)
        {
            action();
            return null;
        }

        string WithItem(string[] args, Func<Item, string> action)
        {
            if (FormsHost.Dialogs.Count > 0)
            {
                return "a dialog is open: answer it first";
            }
            if (args.Length == 0 || !int.TryParse(args[0], out int number) || number < 1 || number > _items.Count)
            {
                return $"no item {(args.Length > 0 ? args[0] : "")} on screen";
            }
            return action(_items[number - 1]);
        }

        static string Tap(Item item)
        {
            switch (item.Target)
            {
                case Button button:
                    ((IButtonController)button).SendClicked();
                    return null;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                // Fires every tap recognizer once, whatever its NumberOfTapsRequired, so a
                // double-tap handler runs on a single tap, unlike Xamarin.Forms.
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(view);
                    }
                    return null;
                default:
                    return "nothing to tap there";
            }
        }

        static string Pick(Item item, string choice)
        {
            if (!(item.Element is Picker picker))
            {
                return "not a picker";
            }
            List<string> choices = (picker.ItemsSource?.Cast<object>() ?? picker.Items).Select(o => o.ToString()).ToList();
            int index = int.TryParse(choice, out int n) ? n - 1 : choices.IndexOf(choice);
            if (index < 0 || index >= choices.Count)
            {
                return $"pick one of: {string.Join(", ", choices.Select((c, i) => $"{i + 1} {c}"))}";
            }
            picker.SelectedIndex = index;
            return null;
        }

        string Swipe(string[] args)
        {
            string directionWord = args.LastOrDefault();
            if (!Enum.TryParse(directionWord, true, out SwipeDirection direction))
            {
                return "swipe [N] up|down";
            }
            IEnumerable<Element> candidates = args.Length > 1 && int.TryParse(args[0], out int n) && n >= 1 && n <= _items.Count
                ? Ancestors(_items[n - 1].Element)
                : _items.SelectMany(i => Ancestors(i.Element)).Distinct();
            foreach (View view in candidates.OfType<View>())
            {
                List<SwipeGestureRecognizer> swipes = view.GestureRecognizers.OfType<SwipeGestureRecognizer>()
                    .Where(s => s.Direction.HasFlag(direction)).ToList();
                if (swipes.Count > 0)
                {
                    // Raises the swipe with no movement at all, so the recognizer's Threshold
                    // plays no part.
                    swipes.ForEach(s => s.SendSwiped(view, direction));
                    return null;
                }
            }
            return "nothing to swipe there";
        }

        static string Answer(string choice)
        {
            Dialog dialog = FormsHost.Dialogs.LastOrDefault();
            if (dialog == null)
            {
                return "no dialog is open";
            }
            string button = int.TryParse(choice, out int n) && n >= 1 && n <= dialog.Buttons.Count
                ? dialog.Buttons[n - 1]
                : dialog.Buttons.FirstOrDefault(b => string.Equals(b, choice, StringComparison.OrdinalIgnoreCase));
            if (button == null)
            {
                return $"answer one of: {string.Join(", ", dialog.Buttons.Select((b, i) => $"{i + 1} {b}"))}";
            }
            dialog.Answer(button);
            return null;
        }

        static IEnumerable<Element> Ancestors(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                yield return e;
            }
        }

        // --- the screen ---

        public string Report()
        {
            var text = new StringBuilder();
            foreach (string line in Host.TakeLog())
            {
                text.Append("  * ").AppendLine(line);
            }
            text.Append(Render());
            return text.ToString();
        }

        string Render()
        {
            _items = new List<Item>();
            Page page = FormsHost.CurrentPage;
            if (Host.CurrentActivity == null || Host.InBackground || page == null)
            {
                return "── home screen ──\n";
            }

            page.Layout(new Rectangle(0, 0, Width, Height));
            ForceLayout(page);
            Host.Pump();

            var occluders = new List<Item>();
            var marks = new List<Item>();
            Collect(page, Point.Zero, false, occluders, marks);
            foreach (Item mark in marks.OrderBy(m => m.Element is Ellipse ? 0 : 1))
            {
                Item marked = _items.LastOrDefault(i => i.Order < mark.Order && Ancestors(i.Element).Contains(mark.Element.Parent)
                    && i.Bounds.Left <= mark.Bounds.Center.X && mark.Bounds.Center.X <= i.Bounds.Right);
                if (marked != null && !marked.Text.EndsWith(mark.Text))
                {
                    marked.Text += mark.Text;
                }
            }
            _items = _items.Where(i => !occluders.Any(o => o.Order > i.Order && o.Bounds.Contains(i.Bounds.Center)
                    && !Ancestors(i.Element).Contains(o.Element) && !Ancestors(o.Element).Contains(i.Element)))
                .OrderBy(i => i.Bounds.Center.Y).ToList();
            var lines = new List<List<Item>>();
            foreach (Item item in _items)
            {
                if (lines.Count == 0 || item.Bounds.Center.Y - lines.Last()[0].Bounds.Center.Y > 10)
                {
                    lines.Add(new List<Item>());
                }
                lines.Last().Add(item);
            }
            lines.ForEach(line => line.Sort((a, b) => a.Bounds.Left.CompareTo(b.Bounds.Left)));
            _items = lines.SelectMany(line => line).ToList();

            var text = new StringBuilder($"── {page.GetType().Name} ──\n");
            int number = 0;
            foreach (List<Item> line in lines)
            {
                text.AppendLine(string.Join("  ", line.Select(item =>
                {
                    item.Number = ++number;
                    if (item.Element is SKCanvasView canvas)
                    {
                        item.Text = $"⟨drawing: {SaveDrawing(canvas, item.Number)}⟩";
                    }
                    string shown = item.Text.Replace("\n", "\n      ");
                    return item.Target != null ? $"[{item.Number}] {shown}" : $"({item.Number}) {shown}";
                })));
            }

            foreach (Dialog dialog in FormsHost.Dialogs)
            {
                text.AppendLine("── dialog ──");
                if (!string.IsNullOrEmpty(dialog.Title))
                {
                    text.AppendLine(dialog.Title);
                }
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    text.AppendLine(dialog.Message);
                }
                text.AppendLine(string.Join("  ", dialog.Buttons.Select((b, i) => $"<{i + 1}> {b}")));
            }
            return text.ToString();
        }

        /// <summary>What a drawing shows, as a picture in the data folder.</summary>
        string SaveDrawing(SKCanvasView canvas, int number)
        {
            string path = System.IO.Path.Combine(_dataDir, "screen", $"drawing-{number}.png");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using SkiaSharp.SKData png = canvas.Snapshot.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);
            System.IO.File.WriteAllBytes(path, png.ToArray());
            return path;
        }

        /// <summary>Lays each layout out again, top down, and the views of collection views
        /// one below the other.</summary>
        static void ForceLayout(Element element)
        {
            if (element is Page page)
            {
                page.ForceLayout();
            }
            else if (element is Layout layout && layout.IsVisible)
            {
                layout.ForceLayout();
            }
            else if (element is ItemsView items)
            {
                // Places every item one below the other at full width and realizes all of them,
                // whereas a Xamarin.Forms CollectionView follows its ItemsLayout, which can be
                // horizontal or a grid, and creates only items near the visible area.
                double top = 0;
                foreach (View view in FormsHost.ItemsOf(items))
                {
                    FormsHost.Realize(view);
                    double height = view.Measure(items.Width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
                    view.Layout(new Rectangle(0, top, items.Width, height));
                    ForceLayout(view);
                    top += height;
                }
            }
            foreach (Element child in element.LogicalChildren)
            {
                ForceLayout(child);
            }
        }

        /// <summary>Walks the page in drawing order; later items cover earlier ones.</summary>
        void Collect(Element element, Point origin, bool inScrollView, List<Item> occluders, List<Item> marks)
        {
            if (!(element is VisualElement visual) || !visual.IsVisible || visual.Opacity <= 0.01)
            {
                return;
            }
            var topLeft = new Point(origin.X + visual.X + visual.TranslationX, origin.Y + visual.Y + visual.TranslationY);
            var bounds = new Rectangle(topLeft, new Size(visual.Width, visual.Height));
            int order = _items.Count + occluders.Count;
            // Elements below the screen are kept inside scroll and collection views, so their
            // whole content is listed, although a real screen shows only the part scrolled to.
            if (bounds.Center.X < 0 || bounds.Center.X > Width || bounds.Center.Y < 0 || (!inScrollView && bounds.Center.Y > Height))
            {
                return;
            }
            // Only layouts and box views with an opaque background hide what lies under their
            // centre, while on a real screen any opaque view drawn later covers what is under it.
            if (!(visual is Page) && (visual is Layout || visual is BoxView) && IsOpaque(visual))
            {
                occluders.Add(new Item { Element = visual, Bounds = bounds, Order = order });
            }

            if (visual is Ellipse || visual is Line)
            {
                string mark = visual is Ellipse ? "◯" : ((View)visual).VerticalOptions.Alignment == LayoutAlignment.End ? "╷" : "╵";
                marks.Add(new Item { Text = mark, Element = visual, Bounds = bounds, Order = order });
                return;
            }

            int before = _items.Count;
            string text = TextOf(visual);
            if (text != null)
            {
                _items.Add(new Item { Text = text, Element = visual, Target = TargetOf(visual), Bounds = bounds, Order = order });
            }

            IEnumerable<Element> children = visual is ItemsView items ? FormsHost.ItemsOf(items) : element.LogicalChildren;
            foreach (Element child in children.ToList())
            {
                Collect(child, topLeft, inScrollView || visual is ScrollView || visual is ItemsView, occluders, marks);
            }

            if (_items.Count == before && visual is View view && TargetOf(view) == view)
            {
                _items.Add(new Item { Text = $"⟨{NameOf(view)}⟩", Element = view, Target = view, Bounds = bounds, Order = order });
            }
        }

        static bool IsOpaque(VisualElement visual)
        {
            return visual.BackgroundColor.A > 0.99 || (visual.Background is SolidColorBrush brush && brush.Color.A > 0.99)
                || visual.Background is GradientBrush;
        }

        static string TextOf(VisualElement visual)
        {
            switch (visual)
            {
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return null;
                    }
                    Color color = label.TextColor;
                    bool dim = color.R == color.G && color.G == color.B && color.R > 0.1 && color.R < 0.9;
                    return dim ? $"~{text.TrimEnd()}~" : text.TrimEnd();
                case Button button:
                    return string.IsNullOrEmpty(button.Text) ? null : button.Text;
                case RadioButton radio:
                    return (radio.IsChecked ? "◉ " : "○ ") + radio.Content?.ToString().Trim();
                case Switch toggle:
                    return toggle.IsToggled ? "on" : "off";
                case Slider slider:
                    return $"slider {slider.Minimum:0}–{slider.Maximum:0}: {slider.Value:0}";
                case Picker picker:
                    return $"{picker.SelectedItem?.ToString() ?? "—"} ▾";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "⟳" : null;
                case ProgressBar progress:
                    return $"▭ {progress.Progress:P0}";
                case Image image:
                    return image.Source is FileImageSource file ? $"⟨image {file.File}⟩" : null;
                case SKCanvasView canvas:
                    return canvas.Snapshot != null ? "⟨drawing⟩" : null;
                default:
                    INativeViewHost renderer = FormsHost.RendererFor(visual);
                    // A loaded, visible AdView is reported as a blank banner, whatever ad it
                    // holds.
                    return renderer?.NativeView is AdView ad && ad.IsLoaded && ad.Visibility == Android.Views.ViewStates.Visible
                        ? "⟨ad: blank banner⟩"
                        : null;
            }
        }

        /// <summary>What a touch on the element reaches: a control itself, else the nearest
        /// element that takes taps.</summary>
        static VisualElement TargetOf(VisualElement visual)
        {
            // Controls count as touch targets even when InputTransparent is set, unlike
            // Xamarin.Forms, where such a view takes no touches; only IsEnabled is checked here.
            if (visual is Button || visual is RadioButton || visual is Switch || visual is Slider || visual is Picker)
            {
                return visual.IsEnabled ? visual : null;
            }
            return Ancestors(visual).OfType<View>()
                .FirstOrDefault(v => !v.InputTransparent && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
        }

        static string NameOf(Element element)
        {
            foreach (Element ancestor in Ancestors(element))
            {
                if (NameScope.GetNameScope(ancestor) is NameScope scope
                    && typeof(NameScope).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(scope) is Dictionary<object, string> names
                    && names.TryGetValue(element, out string name))
                {
                    return name;
                }
            }
            return element.GetType().Name;
        }
    }
}
