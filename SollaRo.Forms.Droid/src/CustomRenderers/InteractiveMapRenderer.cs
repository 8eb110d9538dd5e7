/*
 * Registers a renderer for AndroidMapLayout on Android. When an element is attached, the renderer
 * flags it active and sets one new, empty AbsoluteLayout as both its MapLayout and its Content.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using SollaRo.Forms.Droid.CustomRenderers;
using SollaRo.Forms.Views;

[assembly: ExportRenderer(typeof(AndroidMapLayout), typeof(InteractiveMapRenderer))]

namespace SollaRo.Forms.Droid.CustomRenderers
{
	public class InteractiveMapRenderer : ViewRenderer
	{
        public InteractiveMapRenderer(Context ctx) : base(ctx) { }
        protected override void OnElementChanged(ElementChangedEventArgs<View> e){
            base.OnElementChanged(e); 
            AndroidMapLayout nativeMap = (AndroidMapLayout)Element;
            nativeMap.isActive = true;
            // Content is set to this same object next, so anything later added to MapLayout is
            // what the element shows.
            nativeMap.MapLayout = new AbsoluteLayout();
            nativeMap.Content = nativeMap.MapLayout;
            
        }
}
}
