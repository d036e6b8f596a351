// Stand-in for Xamarin.Forms' Element, NavigableElement, VisualElement and View: the element tree (Parent,
// children, BindingContext handed down), name scopes (Internals.NameScope, FindByName), resources, styles,
// focus, and gesture recognizers with the tap a driver raises.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        Element parent;

        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            // Setting Parent raises no property change, calls no OnParentSet and does not detach
            // from the old parent, unlike Xamarin.Forms' Element.
            set
            {
                parent = value;
                if (value != null)
                    SetInheritedBindingContext(value.BindingContext);
            }
        }

        // The children in tree order; the device runner walks them to show the screen.
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        protected override void OnBindingContextChanged()
        {
            foreach (var child in LogicalChildren.ToList())
                child?.SetInheritedBindingContext(BindingContext);
            base.OnBindingContextChanged();
        }

        internal void Adopt(Element child)
        {
            if (child != null)
                child.Parent = this;
        }
    }

    public abstract class NavigableElement : Element
    {
        /// <summary>
        /// Only the new style is applied here, and the old style's setters are left in place,
        /// unlike Xamarin.Forms, which removes them.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement),
            propertyChanged: (b, o, n) => ((Style)n)?.Apply(b));

        INavigation navigation;

        public INavigation Navigation => navigation ?? (navigation = new NavigationProxy(this));

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);

        ResourceDictionary resources;

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public FlowDirection FlowDirection
        {
            get => (FlowDirection)GetValue(FlowDirectionProperty);
            set => SetValue(FlowDirectionProperty, value);
        }

        // No layout pass here: an element is as large as it asks, else it fills a notional 360x640 screen.
        public double Width => WidthRequest >= 0 ? WidthRequest : 360;
        public double Height => HeightRequest >= 0 ? HeightRequest : 640;

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set => resources = value;
        }

        public bool IsFocused { get; private set; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Here focus is taken at once, Focus always returns true, and no other element loses
        /// focus. Xamarin.Forms instead asks the platform and reports whether focus was taken.
        /// </summary>
        public bool Focus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                Focused?.Invoke(this, new FocusEventArgs(this, true));
            }
            return true;
        }

        public void Unfocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                Unfocused?.Invoke(this, new FocusEventArgs(this, false));
            }
        }

        internal bool TryFindResource(string key, out object value)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && visual.resources != null && visual.resources.TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return Application.Current?.Resources.TryGetValue(key, out value) == true;
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ObservableCollection<IGestureRecognizer> gestureRecognizers = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            gestureRecognizers.CollectionChanged += (s, e) =>
            {
                foreach (var item in e.NewItems ?? new object[0])
                    Adopt(item as Element);
            };
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers => gestureRecognizers;

        public override IEnumerable<Element> LogicalChildren => gestureRecognizers.OfType<Element>();
    }

    // Animations end at once on the device.
    public static class ViewExtensions
    {
        /// <summary>
        /// The view's TranslationX and TranslationY are left unchanged here, unlike Xamarin.Forms,
        /// which ends the animation with them at x and y.
        /// </summary>
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
            => Task.FromResult(true);
    }

    public sealed class Easing
    {
        public static readonly Easing CubicInOut = new Easing();
    }

    public interface IGestureRecognizer
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public event EventHandler Tapped;

        // Raises the tap on the view that holds this recognizer, as a finger would.
        public void SendTapped(View sender)
        {
            if (Command?.CanExecute(null) != false)
                Command?.Execute(null);
            Tapped?.Invoke(sender, EventArgs.Empty);
        }
    }

    public static class NameScopeExtensions
    {
        /// <summary>
        /// When no element up the chain has a name scope, this stub returns default, unlike
        /// Xamarin.Forms, which throws InvalidOperationException.
        /// </summary>
        public static T FindByName<T>(this Element element, string name)
        {
            for (var holder = element; holder != null; holder = holder.Parent)
            {
                var scope = NameScope.GetNameScope(holder);
                if (scope != null)
                    return (T)scope.FindByName(name);
            }
            return default;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        public object FindByName(string name) => names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            names[name] = scopedElement;
        }
    }
}
