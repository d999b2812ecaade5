/*
 * Builds a composite input: a gray size-12 label stacked directly above a CustomEntry, with no
 * spacing between them. Title is a bindable property whose change callback copies each new value
 * into the label, so bindings and styles reach it. Text only passes through to the entry and is
 * not bindable.
 */
using Xamarin.Forms;

namespace MyBenefits.Utilities
{
    /// <summary>
    /// An entry with its Title caption standing above the text the member types.
    /// </summary>
    public class FloatingLabelInput : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title", returnType: typeof(string), declaringType: typeof(FloatingLabelInput), propertyChanged: (bindable, oldValue, newValue) => ((FloatingLabelInput)bindable).title.Text = (string)newValue);

        readonly Label title = new Label { FontSize = 12, TextColor = Color.Gray };
        readonly CustomEntry entry = new CustomEntry();

        public FloatingLabelInput()
        {
            Content = new StackLayout { Spacing = 0, Children = { title, entry } };
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return entry.Text; }
            set { entry.Text = value; }
        }
    }
}
