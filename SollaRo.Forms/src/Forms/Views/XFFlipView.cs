/*
 * Setting FrontView or BackView adds the view to one Grid through FaceChanged, and any change to a
 * face or to IsFlipped reruns ShowFace, which only toggles IsVisible; both faces share the grid's
 * first cell and no animation runs.
 */
using Xamarin.Forms;

namespace SollaRo.Forms.Views
{
    /// <summary>
    /// A card with two faces: the back view shows while IsFlipped is set, the front view otherwise.
    /// Both faces stay in the layout, so neither loses its content across a flip.
    /// </summary>
    public class XFFlipView : ContentView
    {
        public static readonly BindableProperty FrontViewProperty = BindableProperty.Create(
            nameof(FrontView), typeof(View), typeof(XFFlipView), null, propertyChanged: FaceChanged);

        public static readonly BindableProperty BackViewProperty = BindableProperty.Create(
            nameof(BackView), typeof(View), typeof(XFFlipView), null, propertyChanged: FaceChanged);

        public static readonly BindableProperty IsFlippedProperty = BindableProperty.Create(
            nameof(IsFlipped), typeof(bool), typeof(XFFlipView), false, propertyChanged: (b, o, n) => ((XFFlipView)b).ShowFace());

        readonly Grid faces = new Grid();

        public XFFlipView()
        {
            Content = faces;
        }

        public View FrontView
        {
            get { return (View)GetValue(FrontViewProperty); }
            set { SetValue(FrontViewProperty, value); }
        }

        public View BackView
        {
            get { return (View)GetValue(BackViewProperty); }
            set { SetValue(BackViewProperty, value); }
        }

        public bool IsFlipped
        {
            get { return (bool)GetValue(IsFlippedProperty); }
            set { SetValue(IsFlippedProperty, value); }
        }

        static void FaceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var flipView = (XFFlipView)bindable;
            // Dropping the replaced view keeps it from lingering, hidden, in the grid; a null old
            // value, as on the first set, skips this.
            if (oldValue != null)
                flipView.faces.Children.Remove((View)oldValue);
            if (newValue != null)
                flipView.faces.Children.Add((View)newValue);
            // Runs again so a face set after IsFlipped still gets its visibility; e.g. IsFlipped
            // true, then BackView set, shows the back.
            flipView.ShowFace();
        }

        void ShowFace()
        {
            // Either face may be missing; with no BackView, flipping just hides the front and
            // shows nothing.
            if (FrontView != null)
                FrontView.IsVisible = !IsFlipped;
            if (BackView != null)
                BackView.IsVisible = IsFlipped;
        }
    }
}
