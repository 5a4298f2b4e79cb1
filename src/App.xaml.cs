using System.Windows;
using AIPhotoUpscaler.ViewModel;

namespace AIPhotoUpscaler
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public const string AppName = "AI Photo Upscaler";

        /// <summary>
        /// Holds the keys that the splash screen loads for the main window.
        /// </summary>
        public MainViewModel ViewModel { get; } = new MainViewModel();
    }
}
