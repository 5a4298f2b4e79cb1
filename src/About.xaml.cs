/*
 * Fills the About window's name and version text from App.AppName and the executing assembly's
 * version once the XAML has loaded.
 */
using System.Reflection;
using System.Windows;

namespace AIPhotoUpscaler
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            txtBlk_appName.Text = App.AppName;
            txtBlk_version.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}
