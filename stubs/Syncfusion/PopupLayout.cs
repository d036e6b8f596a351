// Stand-in for Syncfusion.XForms.PopupLayout: a popup whose view is made from PopupView.ContentTemplate when it is
// shown and dropped when it is dismissed. A popup layout in a page shows its popup among its children; one made in
// code and never placed in a page is shown over the page on screen, takes that page's BindingContext, and is
// listed in Floating so that the device runner can show it.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupStyle : BindableObject
    {
        public float CornerRadius { get; set; }
        public Color OverlayColor { get; set; }
    }

    public class PopupView : ContentView
    {
        public DataTemplate ContentTemplate { get; set; }
        public PopupStyle PopupStyle { get; } = new PopupStyle();
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowHeader { get; set; } = true;
    }

    public class SfPopupLayout : ContentView
    {
        static readonly List<SfPopupLayout> floating = new List<SfPopupLayout>();
        PopupView popupView;

        public SfPopupLayout()
        {
            PopupView = new PopupView();
        }

        // The open popups that are in no page, the latest last.
        public static IReadOnlyList<SfPopupLayout> Floating
        {
            get
            {
                lock (floating)
                    return floating.ToList();
            }
        }

        public PopupView PopupView
        {
            get => popupView;
            set
            {
                popupView = value;
                value.Parent = this;
            }
        }

        public bool StaysOpen { get; set; }

        public bool IsOpen
        {
            get => Open;
            set
            {
                if (value)
                    Show();
                else
                    Dismiss();
            }
        }

        bool Open { get; set; }

        public void Show()
        {
            if (Open)
                return;
            Open = true;
            if (Parent == null && Application.Current?.VisiblePage is Page page)
            {
                while (page is NavigationPage navigationPage)
                    page = navigationPage.CurrentPage;
                Parent = page;
                lock (floating)
                    floating.Add(this);
            }
            // The popup's view takes this layout's BindingContext as it is now.
            PopupView.Parent = this;
            if (PopupView.ContentTemplate?.CreateContent() is View content)
                PopupView.Content = content;
        }

        // Where it shows does not matter on the console screen.
        public void Show(double xPosition, double yPosition) => Show();

        public void Dismiss()
        {
            if (!Open)
                return;
            Open = false;
            lock (floating)
            {
                if (floating.Remove(this))
                    Parent = null;
            }
        }

        public override IEnumerable<Element> LogicalChildren => Open ? base.LogicalChildren.Concat(new[] { PopupView }) : base.LogicalChildren;
    }
}
