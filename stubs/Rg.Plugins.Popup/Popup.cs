// Stand-in for the popup library Rg.Plugins.Popup, which the package registry does not serve.
// It keeps the stack of open popups; the phone stand-in shows the top one over the page.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;

    public static class NavigationExtension
    {
        public static readonly List<PopupPage> PopupStack = new List<PopupPage>();

        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            PopupStack.Add(page);
            return Task.CompletedTask;
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            PopupStack.RemoveAt(PopupStack.Count - 1);
            return Task.CompletedTask;
        }
    }
}
