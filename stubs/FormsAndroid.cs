// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init gives
// Forms its platform services (a main-thread queue, timers, named sizes, text measuring, idiom
// Phone, runtime platform Android, Application.Properties kept in a file), registers the
// [assembly: Dependency] and [assembly: ExportRenderer] types; FormsAppCompatActivity runs the
// application's lifecycle, shows pages pushed modally and alerts as Android's renderer does, and
// ViewRenderer hosts a native view for a Forms element. Animations are off, as on a phone with
// animations disabled: each one ends at once. Called members only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target)
            : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            // The idiom is always Phone here, whereas the real Init picks Phone or Tablet from the
            // device's screen configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertyStore>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        sealed class PhoneInfo : Xamarin.Forms.Internals.DeviceInfo
        {
            public override Size PixelScreenSize => new Size(Host.WidthPixels, Host.HeightPixels);
            public override Size ScaledScreenSize => new Size(Host.WidthPixels / Host.Density, Host.HeightPixels / Host.Density);
            public override double ScalingFactor => Host.Density;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// This returns an empty dictionary, so Device.Styles keys such as the title and body
            /// styles resolve to nothing; the real provider fills them from Android text
            /// appearances.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties in a file of the device's data folder.</summary>
        sealed class PropertyStore : IDeserializer
        {
            static readonly Type[] KnownTypes = { typeof(DateTime), typeof(int), typeof(long), typeof(bool), typeof(double), typeof(string) };
            static string FilePath => Path.Combine(Host.DataDir, "PropertyStore.forms");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                if (!File.Exists(FilePath))
                {
                    return Task.FromResult<IDictionary<string, object>>(null);
                }
                using FileStream stream = File.OpenRead(FilePath);
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes);
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                using FileStream stream = File.Create(FilePath);
                var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), KnownTypes);
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
                return Task.CompletedTask;
            }
        }

        sealed class NoAnimationTicker : Ticker
        {
            public override bool SystemEnabled => false;

            protected override void DisableTimer()
            {
            }

            protected override void EnableTimer()
            {
            }
        }

        sealed class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Host.IsMainThread;
            /// <summary>
            /// This is always Dark, whatever the device is set to, whereas the real service reads
            /// the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Dark;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Host.Post(action);
            public Ticker CreateTicker() => new NoAnimationTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            /// <summary>
            /// This only logs the address, whereas the real service starts an activity to open it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Host.Print($"opened: {uri}");
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.StartTimer(interval, callback);
            public void QuitApplication() => Host.Sleep();
            /// <summary>
            /// This throws, whereas the real service returns an isolated storage store for the app.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using var client = new HttpClient();
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Sizes come from the estimates in MeasureNative, not from an Android layout pass.
                // The minimum request is the measured size with each side capped at 20.
                Size size = FormsHost.MeasureNative(view, widthConstraint, heightConstraint);
                return new SizeRequest(size, new Size(Math.Min(size.Width, 20), Math.Min(size.Height, 20)));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(Math.Max(0, color.A) * 255));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>Hosts the native view made for a Forms element; the stand-in device creates it
    /// when the element is on screen and disposes it when the element leaves.</summary>
    public abstract class ViewRenderer<TElement, TNativeView> : global::Android.Views.ViewGroup, IRegisterable, INativeViewHost
        where TElement : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        public TNativeView Control { get; private set; }

        global::Android.Views.View INativeViewHost.NativeView => Control;

        /// <summary>
        /// Only OnElementChanged is raised. Unlike the real renderer, this one does not subscribe
        /// to the element's property changes, so later edits to the element reach no renderer
        /// method.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            TElement old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        /// <summary>
        /// This only stores the control, whereas the real renderer also adds it to the renderer as
        /// a child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        enum State
        {
            Created,
            Started,
            Restarted,
            Stopped,
        }

        Application _application;
        State _state;
        bool _shown;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            FormsHost.Attach(application);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _state = State.Created;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_state == State.Created)
            {
                _application?.SendStart();
            }
            else if (_state == State.Restarted)
            {
                _application?.SendResume();
            }
            _state = State.Started;
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            _state = State.Restarted;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_shown && _application?.MainPage != null)
            {
                _shown = true;
                FormsHost.Show(_application.MainPage);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            _state = State.Stopped;
            _application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (FormsHost.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }
    }
}

namespace StandIn
{
    using Xamarin.Forms;

    public interface INativeViewHost
    {
        Android.Views.View NativeView { get; }

        void SetElement(VisualElement element);

        void Dispose();
    }

    /// <summary>An alert or action sheet on screen; Answer takes one of Buttons.</summary>
    public sealed class Dialog
    {
        internal Dialog(string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            _answer = answer;
        }

        readonly Action<string> _answer;

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        public void Answer(string button)
        {
            FormsHost.Dialogs.Remove(this);
            _answer(button);
        }
    }

    /// <summary>What the Forms Android platform keeps: the application, its modal pages, the
    /// dialogs on screen and the native views made for elements.</summary>
    public static class FormsHost
    {
        sealed class Navigation : INavigation
        {
            public IReadOnlyList<Page> ModalStack => Modals;
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

            /// <summary>
            /// The animated argument is ignored, and the returned task is already complete. The
            /// real platform completes it once the page transition is done.
            /// </summary>
            public Task PushModalAsync(Page modal, bool animated)
            {
                Page covered = CurrentPage;
                Modals.Add(modal);
                ((IPageController)covered)?.SendDisappearing();
                Show(modal);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                Page modal = Modals.Last();
                Modals.Remove(modal);
                ((IPageController)modal).SendDisappearing();
                ((IPageController)CurrentPage)?.SendAppearing();
                return Task.FromResult(modal);
            }

            public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
            public Task<Page> PopAsync() => throw new NotSupportedException();
            public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
            public Task PopToRootAsync() => throw new NotSupportedException();
            public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
            public Task PushAsync(Page page) => throw new NotSupportedException();
            public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
            public void RemovePage(Page page) => throw new NotSupportedException();
        }

        static readonly List<Page> Modals = new List<Page>();
        static readonly ConditionalWeakTable<VisualElement, INativeViewHost> Renderers = new ConditionalWeakTable<VisualElement, INativeViewHost>();
        static readonly ConditionalWeakTable<object, View> ItemViews = new ConditionalWeakTable<object, View>();
        static readonly ConditionalWeakTable<Page, object> Shown = new ConditionalWeakTable<Page, object>();
        static readonly object Subscriber = new object();

        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        public static Application Application { get; private set; }

        /// <summary>The page in front: the top modal page, else the main page.</summary>
        public static Page CurrentPage => Modals.Count > 0 ? Modals.Last() : Application?.MainPage;

        /// <summary>A new process: Forms keeps no service, subscription, page or dialog of the
        /// last one.</summary>
        public static void Reset()
        {
            var implementations = (IDictionary)typeof(DependencyService)
                .GetField("DependencyImplementations", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            implementations.Clear();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Application.Current = null;
            Application = null;
            Modals.Clear();
            Dialogs.Clear();
        }

        internal static void Attach(Application application)
        {
            Application = application;
            application.NavigationProxy.Inner = new Navigation();
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
                Dialogs.Add(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer => args.SetResult(answer == args.Accept))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
                Dialogs.Add(new Dialog(args.Title, null, args.Buttons.Append(args.Destruction).Append(args.Cancel), args.SetResult)));
        }

        /// <summary>A page comes on screen: it and each element later added to it get their
        /// native side, which an element removed from it loses.</summary>
        internal static void Show(Page page)
        {
            if (!Shown.TryGetValue(page, out _))
            {
                Shown.Add(page, null);
                page.DescendantAdded += (sender, e) => Realize(e.Element);
                page.DescendantRemoved += (sender, e) => Release(e.Element);
            }
            Realize(page);
            ((IPageController)page).SendAppearing();
        }

        /// <summary>An element and its children get their native side.</summary>
        public static void Realize(Element element)
        {
            if (element is VisualElement visual)
            {
                ((IVisualElementController)visual).IsPlatformEnabled = true;
                RendererFor(visual);
            }
            foreach (Element child in element.LogicalChildren)
            {
                Realize(child);
            }
        }

        static void Release(Element element)
        {
            if (element is VisualElement visual && Renderers.TryGetValue(visual, out INativeViewHost renderer))
            {
                Renderers.Remove(visual);
                renderer.Dispose();
            }
        }

        /// <summary>An open dialog is cancelled; else the page in front handles back, or a modal
        /// page is closed.</summary>
        internal static bool SendBackButtonPressed()
        {
            if (Dialogs.Count > 0)
            {
                Dialog dialog = Dialogs.Last();
                dialog.Answer(dialog.Buttons.Last());
                return true;
            }
            Page page = CurrentPage;
            if (page == null || page.SendBackButtonPressed())
            {
                return true;
            }
            if (Modals.Count > 0)
            {
                _ = Application.NavigationProxy.PopModalAsync();
                return true;
            }
            return false;
        }

        /// <summary>The native view for an element with a renderer of the app, made on first
        /// use.</summary>
        public static INativeViewHost RendererFor(VisualElement element)
        {
            if (Renderers.TryGetValue(element, out INativeViewHost renderer))
            {
                return renderer;
            }
            if (Registrar.Registered.GetHandlerType(element.GetType()) == null)
            {
                return null;
            }
            renderer = Registrar.Registered.GetHandlerForObject<IRegisterable>(element, Android.App.Application.Context) as INativeViewHost;
            if (renderer != null)
            {
                Renderers.Add(element, renderer);
                renderer.SetElement(element);
            }
            return renderer;
        }

        /// <summary>The views a collection view shows for its items, made from its item
        /// template.</summary>
        public static IEnumerable<View> ItemsOf(ItemsView itemsView)
        {
            if (itemsView.ItemsSource == null)
            {
                yield break;
            }
            foreach (object item in itemsView.ItemsSource)
            {
                if (!ItemViews.TryGetValue(item, out View view))
                {
                    DataTemplate template = itemsView.ItemTemplate is DataTemplateSelector selector
                        ? selector.SelectTemplate(item, itemsView)
                        : itemsView.ItemTemplate;
                    object content = template?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item.ToString() };
                    view.BindingContext = item;
                    view.Parent = itemsView;
                    ItemViews.Add(item, view);
                }
                yield return view;
            }
        }

        internal static Size MeasureNative(VisualElement view, double widthConstraint, double heightConstraint)
        {
            switch (view)
            {
                case Label label:
                    string text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    return Pad(MeasureText(text, label.FontSize, widthConstraint - label.Padding.HorizontalThickness, label.LineBreakMode), label.Padding);
                case Button button:
                    return Pad(MeasureText(button.Text, button.FontSize, double.PositiveInfinity, LineBreakMode.NoWrap), new Thickness(16, 10));
                case RadioButton radio:
                    return Pad(MeasureText(radio.Content?.ToString(), radio.FontSize, double.PositiveInfinity, LineBreakMode.NoWrap), new Thickness(40, 10, 8, 10));
                case Picker picker:
                    return Pad(MeasureText(picker.SelectedItem?.ToString() ?? picker.Title, picker.FontSize, double.PositiveInfinity, LineBreakMode.NoWrap), new Thickness(8, 10, 32, 10));
                case Switch _:
                    return new Size(52, 32);
                case Slider _:
                    return new Size(Math.Min(widthConstraint, 200), 40);
                case ActivityIndicator _:
                    return new Size(40, 40);
                case ProgressBar _:
                    return new Size(Math.Min(widthConstraint, 100), 6);
                case Image _:
                    return new Size(32, 32);
                case Xamarin.Forms.Shapes.Line line:
                    return new Size(Math.Max(line.X1, line.X2) + line.StrokeThickness, Math.Max(line.Y1, line.Y2));
                case ItemsView items:
                    // An unconstrained items view is given a width of 300. Its height is the sum
                    // of its item views' requested heights, whereas the real platform measures a
                    // native list.
                    double width = double.IsInfinity(widthConstraint) ? 300 : widthConstraint;
                    double height = ItemsOf(items).Sum(v => v.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height);
                    return new Size(width, height);
                default:
                    return Size.Zero;
            }
        }

        /// <summary>
        /// Text is estimated, not measured by Android: each text element is 0.55 times the font
        /// size wide and each line is 1.2 times it high. For example, "Hello" at size 14 gives 5 ×
        /// 7.7 = 38.5 by 16.8. A 100-element line at size 14 measures 770; with word wrap and a
        /// maxWidth of 300, it becomes ceil(770 / 300) = 3 lines, giving 300 by 50.4.
        /// </summary>
        static Size MeasureText(string text, double fontSize, double maxWidth, LineBreakMode lineBreakMode)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new Size(0, fontSize * 1.2);
            }
            double charWidth = fontSize * 0.55;
            double lineHeight = fontSize * 1.2;
            bool wrap = lineBreakMode == LineBreakMode.WordWrap || lineBreakMode == LineBreakMode.CharacterWrap;
            double widest = 0;
            int lines = 0;
            foreach (string line in text.Replace("\r", "").Split('\n'))
            {
                double width = new StringInfo(line).LengthInTextElements * charWidth;
                int count = wrap && maxWidth > 0 && width > maxWidth && !double.IsInfinity(maxWidth) ? (int)Math.Ceiling(width / maxWidth) : 1;
                widest = Math.Max(widest, count > 1 ? maxWidth : width);
                lines += count;
            }
            return new Size(widest, lines * lineHeight);
        }

        static Size Pad(Size size, Thickness padding) => new Size(size.Width + padding.HorizontalThickness, size.Height + padding.VerticalThickness);
    }
}
