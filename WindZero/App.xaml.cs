/*
 * Loads the app's XAML components and shows an AppShell as its main page.
 */
using Xamarin.Forms;

namespace WindZero
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new AppShell();
        }
    }
}
