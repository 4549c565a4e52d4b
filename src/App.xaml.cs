/*
 * Loads the app's XAML and makes a new AppShell its root page.
 */
namespace fendaNix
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
