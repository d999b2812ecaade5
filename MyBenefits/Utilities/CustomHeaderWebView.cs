/*
 * A WebView subclass with a bindable CustomHeaderValue property holding a string-to-string
 * dictionary. The property has no default value, so it reads null until it is set.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MyBenefits.Utilities
{
   public class CustomHeaderWebView : WebView
    {
        public static readonly BindableProperty CustomHeaderValueProperty = BindableProperty.Create(propertyName: "CustomHeaderValue", returnType: typeof(Dictionary<string, string>), declaringType: typeof(CustomHeaderWebView));


        public Dictionary<string, string> CustomHeaderValue
        {
            get { return (Dictionary<string, string>)GetValue(CustomHeaderValueProperty); }
            set { SetValue(CustomHeaderValueProperty, value); }
        }
    }
}
