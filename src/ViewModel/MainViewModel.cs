/*
 * Holds the input and output images as bindable properties, each raising PropertyChanged with its
 * own name on every set, even when the value is unchanged. It also holds a list of key entries
 * that is created once and never replaced, so only its contents change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using AIPhotoUpscaler.Model;

namespace AIPhotoUpscaler.ViewModel
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private BitmapImage imgInput;
        private BitmapImage imgOutput;

        public event PropertyChangedEventHandler PropertyChanged;

        public BitmapImage ImgInput
        {
            get { return imgInput; }
            set { imgInput = value; OnPropertyChanged(nameof(ImgInput)); }
        }

        public BitmapImage ImgOutput
        {
            get { return imgOutput; }
            set { imgOutput = value; OnPropertyChanged(nameof(ImgOutput)); }
        }

        public List<ApiKeyInfo> ApiKeysList { get; } = new List<ApiKeyInfo>();

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
