/*
 * Loads the app's XAML resources and shows a new MainPage as the root page.
 */
using Xamarin.Forms;

namespace BELNETIA
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }
    }
}
