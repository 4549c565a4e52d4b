/*
 * Shell root page whose content is built entirely from its XAML markup.
 */
namespace fendaNix
{
    public partial class AppShell : Microsoft.Maui.Controls.Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
