// Stand-in for the platform that starts the app and shows its page. On a phone or a PC the MAUI
// platform creates the app, its window and its views; no such platform runs on net10.0, so this
// does the same steps by hand, on the main thread of PlatformServices: sets
// IPlatformApplication.Current so Services reaches the app's service provider, calls
// MauiProgram.CreateMauiApp(), asks the App for its window through IApplication.CreateWindow,
// lays the page out at a screen size, raises its Appearing, raises Loaded on every view, realises
// each CollectionView's items from its ItemTemplate (content, BindingContext, Loaded) as its
// items come and go, gives each CollectionView a handler so that its ScrollTo requests are raised
// (and the item scrolled to is remembered), gives the window and its page handlers so that MAUI
// subscribes the window's alert manager, and holds the action sheets the page asks for, as a
// platform shows its native sheet, until a button is tapped (the alert manager finds this answer
// among the window's services under the key "Microsoft.Maui.Controls.DisplayActionSheet"), and
// prints the screen as text. VisualElement.SendLoaded and
// TapGestureRecognizer.SendTapped are internal to MAUI, and which properties are bound is read
// from BindableObject's internal property table, all by reflection.
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace SolraBex.Host
{
    public sealed class AppHost : IPlatformApplication
    {
        const BindingFlags Internal = BindingFlags.Instance | BindingFlags.NonPublic;
        static readonly MethodInfo sendLoaded = typeof(VisualElement).GetMethod("SendLoaded", Internal, Type.EmptyTypes);
        static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", Internal);
        static readonly FieldInfo properties = typeof(BindableObject).GetField("_properties", Internal);

        readonly Dictionary<ItemsView, Dictionary<object, View>> realised = new();
        readonly Dictionary<ItemsView, int> scrolledTo = new();

        AppHost(IServiceProvider services)
        {
            Services = services;
        }

        public IServiceProvider Services { get; }

        public IApplication Application { get; private set; }

        public Window Window { get; private set; }

        public Page Page => Window.Page;

        /// <summary>
        /// The action sheet on the screen, until one of its buttons is tapped.
        /// </summary>
        public ActionSheetArguments ActionSheet { get; private set; }

        /// <summary>
        /// Starts the app as a platform would and shows its window's page at the given size.
        /// </summary>
        public static Task<AppHost> StartAsync(double width = 1920, double height = 1080)
        {
            return PlatformServices.RunOnMainThreadAsync(() =>
            {
                var mauiApp = MauiProgram.CreateMauiApp();
                var host = new AppHost(mauiApp.Services);
                IPlatformApplication.Current = host;
                host.Application = mauiApp.Services.GetRequiredService<IApplication>();
                host.Window = (Window)host.Application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
                ((IView)host.Page).Arrange(new Rect(0, 0, width, height));
                host.Window.Handler = new WindowHandler(new MauiContext(new WindowServices(mauiApp.Services, host.ShowActionSheet)));
                host.Page.Handler = new PageHandler(new MauiContext(mauiApp.Services));
                host.Page.SendAppearing();
                host.Load(host.Page);
                return Task.FromResult(host);
            });
        }

        /// <summary>
        /// Taps a view as a finger would: its tap gestures fire.
        /// </summary>
        public Task TapAsync(View view)
        {
            return PlatformServices.RunOnMainThreadAsync(() =>
            {
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.Buttons.HasFlag(ButtonsMask.Primary)).ToList())
                    sendTapped.Invoke(tap, new object[] { view, null });
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Taps a button of the action sheet on the screen by its text; the cancel button's text cancels.
        /// </summary>
        public Task TapActionSheetAsync(string button)
        {
            return PlatformServices.RunOnMainThreadAsync(() =>
            {
                var sheet = ActionSheet;
                ActionSheet = null;
                sheet.SetResult(button);
                return Task.CompletedTask;
            });
        }

        Task<string> ShowActionSheet(Page page, ActionSheetArguments sheet)
        {
            ActionSheet = sheet;
            return sheet.Result.Task;
        }

        /// <summary>
        /// Every view on the screen, depth first, with its depth; hidden views are given but not
        /// their children.
        /// </summary>
        public static IEnumerable<(Element Element, int Depth)> Walk(Element element, int depth = 0)
        {
            yield return (element, depth);
            if (element is VisualElement { IsVisible: false })
                yield break;
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
                foreach (var item in Walk(child, depth + 1))
                    yield return item;
        }

        /// <summary>
        /// The views of a type on the screen, read on the main thread.
        /// </summary>
        public IEnumerable<T> Find<T>() where T : Element
        {
            List<T> find() => Walk(Window).Select(e => e.Element).OfType<T>().ToList();
            return MainThread.IsMainThread ? find() : PlatformServices.RunOnMainThreadAsync(() => Task.FromResult(find())).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The screen as text, read on the main thread.
        /// </summary>
        public Task<string> PrintAsync() => PlatformServices.RunOnMainThreadAsync(() => Task.FromResult(Print()));

        /// <summary>
        /// Prints the screen once it has stopped changing for a while (loads run in the
        /// background), or after the time limit.
        /// </summary>
        public async Task<string> PrintWhenSettledAsync(TimeSpan limit)
        {
            string last = await PrintAsync();
            var end = DateTime.UtcNow + limit;
            while (DateTime.UtcNow < end)
            {
                await Task.Delay(500);
                string now = await PrintAsync();
                if (now == last)
                    break;
                last = now;
            }
            return last;
        }

        string Print()
        {
            var text = new StringBuilder();
            foreach (var (element, depth) in Walk(Window))
            {
                text.Append(' ', depth * 2).Append(element.GetType().Name);
                if (element is VisualElement { IsVisible: false })
                    text.Append(" (hidden)");
                if (element is Label label)
                    text.Append(" Text=").Append(Format(label.FormattedText?.Spans.Aggregate("", (s, span) => s + span.Text) ?? label.Text));
                if (element is Image image)
                    text.Append(" Source=").Append(Format(image.Source));
                if (element is StructuredItemsView { ItemsLayout: GridItemsLayout layout })
                    text.Append(" Span=").Append(layout.Span);
                if (element is ItemsView scrolled && scrolledTo.TryGetValue(scrolled, out int index))
                    text.Append(" ScrolledTo=").Append(index);
                foreach (var (property, value) in Bound(element))
                    if (property != Label.TextProperty && property != Image.SourceProperty)
                        text.Append(' ').Append(property.PropertyName).Append('=').Append(Format(value));
                text.AppendLine();
            }
            return text.ToString();
        }

        /// <summary>
        /// The properties of a view that have a binding, with their values, leaving out commands
        /// and binding contexts.
        /// </summary>
        static IEnumerable<(BindableProperty, object)> Bound(BindableObject bindable)
        {
            foreach (var context in ((IDictionary)properties.GetValue(bindable)).Values)
            {
                var property = (BindableProperty)context.GetType().GetField("Property").GetValue(context);
                var bindings = context.GetType().GetField("Bindings").GetValue(context);
                if (bindings == null || (int)bindings.GetType().GetProperty("Count").GetValue(bindings) == 0
                    || property == BindableObject.BindingContextProperty || typeof(ICommand).IsAssignableFrom(property.ReturnType))
                    continue;
                yield return (property, bindable.GetValue(property));
            }
        }

        static string Format(object value) => value switch
        {
            null => "null",
            string s => "\"" + s.Replace("\n", " ").Replace("\r", "") + "\"",
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            StreamImageSource => "(image stream)",
            Color color => color.ToArgbHex(),
            IEnumerable items => $"[{items.Cast<object>().Count()} items]",
            _ => value.ToString(),
        };

        /// <summary>
        /// Raises Loaded on a view and everything under it, and realises the items of every
        /// CollectionView met on the way.
        /// </summary>
        void Load(Element element)
        {
            foreach (var (e, _) in Walk(element).ToList())
            {
                if (e is VisualElement visual)
                    sendLoaded.Invoke(visual, null);
                if (e is ItemsView items && !realised.ContainsKey(items))
                    Realise(items);
            }
        }

        void Realise(ItemsView view)
        {
            realised[view] = new Dictionary<object, View>();
            var handler = new ItemsViewHandler();
            handler.SetMauiContext(new MauiContext(Services));
            view.Handler = handler;
            view.ScrollToRequested += (s, e) => scrolledTo[view] = e.Mode == ScrollToMode.Element
                ? (view.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList().IndexOf(e.Item) : e.Index;
            INotifyCollectionChanged watched = null;
            void Sync()
            {
                if (watched != null)
                    watched.CollectionChanged -= OnChanged;
                watched = view.ItemsSource as INotifyCollectionChanged;
                if (watched != null)
                    watched.CollectionChanged += OnChanged;
                SyncItems(view);
            }
            void OnChanged(object sender, NotifyCollectionChangedEventArgs e) => MainThread.BeginInvokeOnMainThread(() => SyncItems(view));
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ItemsView.ItemsSource))
                    Sync();
            };
            Sync();
        }

        /// <summary>
        /// Keeps the item views in step with ItemsSource: a new item gets its content from the
        /// ItemTemplate, with the item as BindingContext, and is loaded; a gone item's view goes.
        /// </summary>
        void SyncItems(ItemsView view)
        {
            var views = realised[view];
            var items = (view.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
            foreach (var gone in views.Keys.Except(items).ToList())
            {
                view.RemoveLogicalChild(views[gone]);
                views.Remove(gone);
            }
            for (int index = 0; index < items.Count; index++)
            {
                var item = items[index];
                if (views.ContainsKey(item))
                    continue;
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                var content = (View)template.CreateContent();
                content.BindingContext = item;
                views[item] = content;
                view.InsertLogicalChild(Math.Min(index, ((IVisualTreeElement)view).GetVisualChildren().Count), content);
                Load(content);
            }
        }
    }

    /// <summary>
    /// The platform side of a CollectionView: with a handler set, MAUI raises its ScrollTo
    /// requests, which a platform list would carry out.
    /// </summary>
    sealed class ItemsViewHandler : ViewHandler<ItemsView, object>
    {
        public ItemsViewHandler() : base(new PropertyMapper<ItemsView, ItemsViewHandler>())
        {
        }

        protected override object CreatePlatformView() => new object();
    }

    /// <summary>
    /// The platform side of the window, whose services answer its alert manager.
    /// </summary>
    sealed class WindowHandler : ElementHandler<Window, object>
    {
        public WindowHandler(IMauiContext context) : base(new PropertyMapper<Window, WindowHandler>())
        {
            SetMauiContext(context);
        }

        protected override object CreatePlatformElement() => new object();
    }

    /// <summary>
    /// The platform side of the page: with it set, the window subscribes its alert manager.
    /// </summary>
    sealed class PageHandler : ViewHandler<Page, object>
    {
        public PageHandler(IMauiContext context) : base(new PropertyMapper<Page, PageHandler>())
        {
            SetMauiContext(context);
        }

        protected override object CreatePlatformView() => new object();
    }

    /// <summary>
    /// The window's services: the app's, and the platform's action sheet, which the host holds until
    /// a button is tapped.
    /// </summary>
    sealed class WindowServices(IServiceProvider services, Func<Page, ActionSheetArguments, Task<string>> actionSheet) : IKeyedServiceProvider
    {
        public object GetService(Type serviceType) => services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            serviceKey is "Microsoft.Maui.Controls.DisplayActionSheet" ? actionSheet : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} under {serviceKey}.");
    }
}
