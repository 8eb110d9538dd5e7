/*
 * Defines a view with three bindable appearance settings: a corner radius (default 12), a border
 * width (default 2) and a background color (default Color.Default). Each has a CLR property that
 * reads and writes the bindable store through GetValue and SetValue. This lets the values come
 * from XAML, styles or bindings and raise change notifications.
 */
using Xamarin.Forms;

namespace SollaRo.Forms.Views
{
    public class RoundedBorderedView : View
    {
        public static readonly BindableProperty RoundedBorderedCornerRadiusProperty = BindableProperty.Create(
            propertyName: "RoundedBorderedCornerRadius",
            returnType: typeof(double),
            declaringType: typeof(RoundedBorderedView),
            defaultValue: 12.0);

        public double RoundedBorderedCornerRadius
        {
            // The cast is valid because the property's returnType is double.
            get { return (double)GetValue(RoundedBorderedCornerRadiusProperty); }
            set { SetValue(RoundedBorderedCornerRadiusProperty, value); }
        }


        public static readonly BindableProperty RoundedBorderedBorderWidthProperty = BindableProperty.Create(
            propertyName: "RoundedBorderedBorderWidth",
            returnType: typeof(double),
            declaringType: typeof(RoundedBorderedView),
            defaultValue: 2.0);

        public double RoundedBorderedBorderWidth
        {
            get { return (double)GetValue(RoundedBorderedBorderWidthProperty); }
            set { SetValue(RoundedBorderedBorderWidthProperty, value); }
        }


        /// <summary>
        /// Color.Default is the Xamarin.Forms marker for "no color set" and is not a real color
        /// value.
        /// </summary>
        public static readonly BindableProperty RoundedBorderedBackgroundColorProperty = BindableProperty.Create(
            propertyName: "RoundedBorderedBackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(RoundedBorderedView),
            defaultValue: Color.Default);

        public Color RoundedBorderedBackgroundColor
        {
            get { return (Color)GetValue(RoundedBorderedBackgroundColorProperty); }
            set { SetValue(RoundedBorderedBackgroundColorProperty, value); }
        }
    }
}
