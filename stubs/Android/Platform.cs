// Stand-in for Xamarin.Forms.Platform.Android (activity, renderers, the renderer tree), written from the Android head's calls: renderers run headless against the stand-in Android views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault)
            {
                return global::Android.Graphics.Color.Transparent;
            }
            int a = (int)(self.A * 255), r = (int)(self.R * 255), g = (int)(self.G * 255), b = (int)(self.B * 255);
            return new global::Android.Graphics.Color((a << 24) | (r << 16) | (g << 8) | b);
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

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnPropertyChanged;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnPropertyChanged;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            LayoutToElement();
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Width and Height changes reach the native view here, whereas Xamarin.Forms also
            // applies properties such as IsVisible, Opacity and BackgroundColor to it.
            if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                LayoutToElement();
            }
            OnElementPropertyChanged(sender, e);
        }

        void LayoutToElement()
        {
            if (Element != null)
            {
                float density = Resources.DisplayMetrics.Density;
                // Only the element's size is applied, with the view at the origin: the element's X
                // and Y never reach the native view, whereas Xamarin.Forms lays it out at the
                // element's full bounds.
                Layout((int)(Math.Max(0, Element.Width) * density), (int)(Math.Max(0, Element.Height) * density));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control == control)
            {
                return;
            }
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            control.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            AddView(control);
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new FormsEditText(Context));
            }
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Text;
            }
        }

        /// <summary>
        /// Text flows one way here, from the Entry to the edit text, and typing in the control does
        /// not update Entry.Text as the Xamarin.Forms renderer does; placeholder, colors and
        /// keyboard are not applied either.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Entry.TextProperty.PropertyName)
            {
                Control.Text = Element.Text;
            }
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                SetNativeControl(new TextView(Context));
            }
            if (e.NewElement != null)
            {
                Update();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName)
            {
                Update();
            }
        }

        void Update()
        {
            Control.Text = Element.Text;
            Control.TextSize = (float)(Element.FontSize * Resources.DisplayMetrics.Density);
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;
        bool _sleeping;

        /// <summary>
        /// These are stored but never read in this stub, whereas Xamarin.Forms inflates these
        /// layouts for the navigation toolbar and the tab bar.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (Application.Current != application)
            {
                Application.SetCurrentApplication(application);
            }
            _application = application;
            HeadlessPlatform.Attach(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application != null && !_started)
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && _sleeping)
            {
                _sleeping = false;
                _application.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_application != null && _started && !_sleeping)
            {
                _sleeping = true;
                _application.SendSleep();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_application != null)
            {
                HeadlessPlatform.Detach();
            }
        }

        // Popups close first, then the page goes back; with nothing to go back to, the activity finishes.
        public override void OnBackPressed()
        {
            if (global::Rg.Plugins.Popup.Popup.SendBackPressed())
            {
                return;
            }
            if (_application?.MainPage != null && _application.MainPage.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    // The screen: keeps a renderer for each element of the app's tree that has an exported renderer, and lays the main page out on the screen.
    static class HeadlessPlatform
    {
        static readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        static Application _application;
        static bool _layoutPosted;

        public static void Attach(Application application)
        {
            Detach();
            _application = application;
            application.DescendantAdded += OnDescendantAdded;
            application.DescendantRemoved += OnDescendantRemoved;
            application.PropertyChanged += OnApplicationPropertyChanged;
            OnMainPageChanged(null);
        }

        public static void Detach()
        {
            if (_application == null)
            {
                return;
            }
            _application.DescendantAdded -= OnDescendantAdded;
            _application.DescendantRemoved -= OnDescendantRemoved;
            _application.PropertyChanged -= OnApplicationPropertyChanged;
            if (_application.MainPage != null)
            {
                _application.MainPage.MeasureInvalidated -= OnMeasureInvalidated;
            }
            foreach (var renderer in new List<IVisualElementRenderer>(_renderers.Values))
            {
                renderer.Dispose();
            }
            _renderers.Clear();
            _application = null;
        }

        public static void AddPopup(Page page)
        {
            AddTree(page);
            page.Layout(ScreenBounds());
        }

        public static void RemovePopup(Page page)
        {
            RemoveTree(page);
        }

        static void AddTree(Element root)
        {
            Add(root);
            foreach (var element in root.Descendants())
            {
                Add(element);
            }
        }

        static void RemoveTree(Element root)
        {
            Remove(root);
            foreach (var element in root.Descendants())
            {
                Remove(element);
            }
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return element != null && _renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        public static void ScreenChanged()
        {
            (Device.Info as HeadlessDeviceInfo)?.ScreenChanged();
            LayoutMainPage();
            foreach (var popup in global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
            {
                popup.Layout(ScreenBounds());
            }
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Add(e.Element);
        }

        static void OnDescendantRemoved(object sender, ElementEventArgs e)
        {
            Remove(e.Element);
        }

        static void Remove(Element element)
        {
            if (!(element is VisualElement visual))
            {
                return;
            }
            visual.IsPlatformEnabled = false;
            if (_renderers.Remove(visual, out var renderer))
            {
                renderer.Dispose();
            }
        }

        static Page _mainPage;

        static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                OnMainPageChanged(_mainPage);
            }
        }

        static void OnMainPageChanged(Page old)
        {
            if (old != null)
            {
                old.MeasureInvalidated -= OnMeasureInvalidated;
                RemoveTree(old);
            }
            _mainPage = _application.MainPage;
            if (_mainPage != null)
            {
                AddTree(_mainPage);
                _mainPage.MeasureInvalidated += OnMeasureInvalidated;
                LayoutMainPage();
            }
        }

        static void OnMeasureInvalidated(object sender, EventArgs e)
        {
            if (!_layoutPosted)
            {
                _layoutPosted = true;
                MainLoop.Post(() =>
                {
                    _layoutPosted = false;
                    _mainPage?.ForceLayout();
                });
            }
        }

        static void Add(Element element)
        {
            if (!(element is VisualElement visual) || _renderers.ContainsKey(visual))
            {
                return;
            }
            visual.IsPlatformEnabled = true;
            var type = Registrar.Registered.GetHandlerTypeForObject(visual);
            // An element with no exported renderer gets only IsPlatformEnabled here and no
            // renderer, whereas Xamarin.Forms falls back to a default renderer for it.
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                return;
            }
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, Forms.Context);
            _renderers[visual] = renderer;
            renderer.SetElement(visual);
            renderer.View.AttachToWindow();
        }

        static Rectangle ScreenBounds()
        {
            var resources = ActivityHost.Resources;
            double density = resources.DisplayMetrics.Density;
            double statusBar = resources.GetDimensionPixelSize(resources.GetIdentifier("status_bar_height", "dimen", "android")) / density;
            return new Rectangle(0, 0, resources.DisplayMetrics.WidthPixels / density, resources.DisplayMetrics.HeightPixels / density - statusBar);
        }

        // The main page fills the screen below the status bar.
        static void LayoutMainPage()
        {
            var page = _application?.MainPage;
            if (page == null)
            {
                return;
            }
            var bounds = ScreenBounds();
            if (page.Bounds != bounds)
            {
                page.Layout(bounds);
            }
            else
            {
                page.ForceLayout();
            }
        }
    }
}

#pragma warning disable CS0618 // MasterDetailPage is what the app's renderer targets
namespace Xamarin.Forms.Platform.Android.AppCompat
{
    // The drawer of a MasterDetailPage: the detail container is added first, the master (drawer) container second.
    public class MasterDetailPageRenderer : DrawerLayout, IVisualElementRenderer
    {
        public MasterDetailPageRenderer(Context context) : base(context)
        {
            DrawerOpened += (s, e) => SetPresented(true);
            DrawerClosed += (s, e) => SetPresented(false);
        }

        public MasterDetailPage Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            if (Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            bool first = Element == null;
            Element = (MasterDetailPage)element;
            if (first)
            {
                // Both containers stay empty because the master and detail pages' renderers are
                // never added to them, whereas in Xamarin.Forms each container holds its page's
                // native view.
                AddView(new FrameLayout(Context) { LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) });
                AddView(new FrameLayout(Context) { LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.MatchParent) });
            }
            Element.PropertyChanged += OnElementPropertyChanged;
            UpdatePresented();
            UpdateDetailBounds();
        }

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPresented")
            {
                UpdatePresented();
            }
            else if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
            {
                UpdateDetailBounds();
            }
        }

        // The detail container fills the drawer layout, so the detail page is laid out at the page's (the screen's) size.
        void UpdateDetailBounds()
        {
            ((IMasterDetailPageController)Element).DetailBounds = new Rectangle(0, 0, Math.Max(0, Element.Width), Math.Max(0, Element.Height));
        }

        void UpdatePresented()
        {
            if (Element.IsPresented)
            {
                OpenDrawer(global::Android.Support.V4.View.GravityCompat.Start);
            }
            else
            {
                CloseDrawers();
            }
        }

        void SetPresented(bool presented)
        {
            if (Element != null && Element.IsPresented != presented)
            {
                ((IElementController)Element).SetValueFromRenderer(MasterDetailPage.IsPresentedProperty, presented);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
