using Xamarin.Forms;

namespace WindZero
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        /// <summary>
        /// Builds the seven-tab shell; tab colours come from the shared BaseStyle.
        /// </summary>
        public AppShell()
        {
            // Must run first: loads the XAML tabs and styles.
            InitializeComponent();            
        }
    }
}
