// Stand-in for Rg.Plugins.Popup: a page shown on top of the app's pages, and the stack that holds
// them. The phone (stubs/Android) shows the stack's pages and sends a tap outside to the top one.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>
        /// A tap outside the popup: closes it when OnBackgroundClicked allows.
        /// </summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await Services.PopupNavigation.Instance.PopAsync();
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => stack;

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                // The popup's own Navigation reaches the app's navigation stack.
                page.NavigationProxy.Inner = Application.Current.MainPage.Navigation;
                stack.Add(page);
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (stack.Count > 0)
                    stack.RemoveAt(stack.Count - 1);
                return Task.CompletedTask;
            }
        }
    }
}
