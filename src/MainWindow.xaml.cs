/*
 * Main window of a photo upscaler. A picked or dropped image is loaded into the view model's
 * ImgInput and checked by IsTheImageValidAsync, and its path is kept in imagePath only when that
 * check passes. Upscale sends that file and the chosen scale factor as a multipart form to a
 * remote service, using the first valid key from the application's ApiKeysList; a 429 reply marks
 * that key invalid and retries. The Base64 result is decoded into ImgOutput, which Save writes to
 * a PNG file. BeforeProcess and AfterProcess wrap each request, disabling import and upscale and
 * showing the progress bar meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using AIPhotoUpscaler.Model;
using AIPhotoUpscaler.ViewModel;
using General.Helpers;

namespace AIPhotoUpscaler;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Path of the image that Upscale sends. Import and drop set it only after the image passes
    /// validation.
    /// </summary>
    string imagePath;
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Writes the current ImgOutput to the file chosen in the dialog; cancelling the dialog writes
    /// nothing.
    /// </summary>
    private void but_save_Click(object sender, RoutedEventArgs e)
    {
        var finalImage = ((MainViewModel)DataContext).ImgOutput;
        var saveDlg = new SaveFileDialog
        {
            Filter = "PNG Images|*.png",
            DefaultExt = ".png",
            Title = "Save Bitmap Image"
        };

        if (saveDlg.ShowDialog() == true)
        {
            string filePath = saveDlg.FileName;
            ImageHelper.SaveBitmapImageToFile(finalImage, filePath);
        }
    }

    /// <summary>
    /// Offers the copy effect only when the drag carries files; any other data keeps the default
    /// effect.
    /// </summary>
    private void Border_DragEnter(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
            e.Effects = DragDropEffects.Copy;
    }

    /// <summary>
    /// Only the first dropped file is used, and imagePath changes only if Init accepts it, so a
    /// rejected drop leaves the previous image ready to upscale.
    /// </summary>
    private async void Border_Drop(object sender, DragEventArgs e)
    {
        try
        {
            string[] filePaths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (filePaths != null && filePaths.Length > 0)
            {
                if (await Init(filePaths[0]))
                {
                    imagePath = filePaths[0];
                }
            }
        }
        catch (Exception ex)
        {
            ErrorMessages.InsertLog("Exception in Border_Drop: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
        }
    }

    private void Border_DragOver(object sender, DragEventArgs e)
    {
        e.Handled = true;
    }

    /// <summary>
    /// Follows the same flow as a drop: the chosen file becomes imagePath only after Init validates
    /// it. The filter also offers bmp and gif files, which must pass the same validation.
    /// </summary>
    private async void but_import_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                if (await Init(openFileDialog.FileName))
                {
                    imagePath = openFileDialog.FileName;
                }
            }
        }
        catch (Exception ex)
        {
            ErrorMessages.InsertLog("Exception in but_import_Click: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);

        }
    }

    /// <summary>
    /// Disables import and upscale for the length of a request and clears the previous result, so
    /// an earlier output is not shown while a new one is pending.
    /// </summary>
    private void BeforeProcess()
    {
        but_import.IsEnabled = false;
        but_upScale.IsEnabled = false;
        PB_Process.Visibility = Visibility.Visible;

        ((MainViewModel)DataContext).ImgOutput = null;
    }

    /// <summary>
    /// Undoes BeforeProcess; UpscaleAsync calls it on each of its exits, and on some failure paths
    /// more than once, which only sets the same values again.
    /// </summary>
    private void AfterProcess()
    {
        but_import.IsEnabled = true;
        but_upScale.IsEnabled = true;
        PB_Process.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Loads the file into ImgInput and lets img_input size itself, since NaN means automatic size
    /// in WPF. It returns false and logs when the file cannot be read as a bitmap. The result is
    /// complete when returned; nothing here runs in the background.
    /// </summary>
    private async Task<bool> InitAsync(string fileName)
    {
        try
        {
            var bitmap = new BitmapImage(new Uri(fileName));
            img_input.Width = double.NaN;
            img_input.Height = double.NaN;

            if (bitmap.PixelWidth > g_input.ActualWidth || bitmap.PixelHeight > g_input.ActualHeight)
            {
                img_input.Stretch = Stretch.Uniform;
            }
            else
            {
                img_input.Stretch = Stretch.Uniform;
            }

            ((MainViewModel)DataContext).ImgInput = new BitmapImage(new Uri(fileName));
            return await Task.FromResult(true);
        }
        catch (Exception ex)
        {
            ErrorMessages.InsertLog("Error in InitAsync: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            return await Task.FromResult(false);
        }
    }

    private async void but_upscale_Click(object sender, RoutedEventArgs e)
    {
        await UpscaleAsync();
    }

    /// <summary>
    /// Runs in this order: pick a key, check the file, build the form, send, then decode the reply
    /// into ImgOutput. A missing key or file shows a message and stops before any request is sent.
    /// </summary>
    private async Task UpscaleAsync()
    {
        try
        {
            BeforeProcess();
            string apiUrl = "https://ai-image-upscaler1.p.rapidapi.com/v1";
            // Returns null once no key in ApiKeysList is valid, including after every key has been
            // marked invalid by the 429 handling below.
            var apiKey = GetApiKey();
            if (apiKey == null)
            {
                MessageBox.Show("We’re sorry, but the server is currently busy. Please try again in a few minutes. If the issue persists, feel free to contact our support team for assistance. Thank you for your patience!",
                    "Server Busy", MessageBoxButton.OK, MessageBoxImage.Warning);
                AfterProcess();
                return;
            }

            // imagePath is null until an image is accepted, and File.Exists returns false for
            // null, so upscaling before any import ends here.
            if (!File.Exists(imagePath))
            {
                new MessageWindow("File not found: " + imagePath, "Error")
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.Show();
                AfterProcess();
                return;
            }
            using (var httpClient = new HttpClient())
            {
                var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                request.Headers.Add("x-rapidapi-key", apiKey.Value);
                request.Headers.Add("Host", "ai-image-upscaler1.p.rapidapi.com");
                request.Headers.Accept.ParseAdd("*/*");
                request.Headers.Add("Connection", "keep-alive");
                request.Headers.AcceptEncoding.ParseAdd("gzip, deflate");

                // The boundary is dashes followed by the current tick count in hex, so each call
                // gets a different one; for example, ticks 255 would end in ff.
                var boundary = "--------------------------" + DateTime.Now.Ticks.ToString("x");
                var formData = new MultipartFormDataContent(boundary);

                // Sets Content-Type with the same boundary string, so the header matches the
                // separators between the parts.
                formData.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);

                // The file stays open until the response is read, because the stream content is
                // read while the request is being sent.
                using (var fileStream = File.OpenRead(imagePath))
                {
                    var imageContent = new StreamContent(fileStream);
                    imageContent.Headers.ContentDisposition =
                        new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "image",
                            FileName = Path.GetFileName(imagePath)
                        };

                    string mimeType = GetMimeType(imagePath);
                    imageContent.Headers.ContentType = new MediaTypeHeaderValue(mimeType);

                    formData.Add(imageContent);

                    // Sends the selected item's content as text; for example, an item whose
                    // content is 4 sends scale_factor 4.
                    var scaleFactorContent = new StringContent((cb_factor.SelectedItem as ComboBoxItem)?.Content.ToString());
                    scaleFactorContent.Headers.ContentDisposition =
                        new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "scale_factor"
                        };
                    formData.Add(scaleFactorContent);



                    request.Content = formData;

                    try
                    {
                        var response = await httpClient.SendAsync(request);
                        var responseContent = await response.Content.ReadAsStringAsync();

                        // Any failure status re-enables the controls and ends the call without
                        // showing a message; only 429 goes on to a retry.
                        if (!response.IsSuccessStatusCode)
                        {
                            AfterProcess();

                            if (response.StatusCode == HttpStatusCode.TooManyRequests)
                            {
                                // IsValid is set before the recursive call, so that call's
                                // GetApiKey picks the next valid key. Once none remain, the chain
                                // ends with the busy message.
                                SetIsValidForApiKey(apiKey, false);
                                await UpscaleAsync();
                            }
                            return;
                        }

                        // The default naming strategy leaves C# property names unchanged, so
                        // ApiResponse.result_base64 is matched against the JSON field of the same
                        // name.
                        var settings = new JsonSerializerSettings
                        {
                            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
                            {
                                NamingStrategy = new Newtonsoft.Json.Serialization.DefaultNamingStrategy()
                            }
                        };

                        // A missing result_base64, malformed Base64 or bytes that DisplayImage
                        // cannot decode throw here and are handled by the outer catch.
                        var base64Image = Convert.FromBase64String(
                                    JsonConvert.DeserializeObject<ApiResponse>(responseContent, settings).result_base64);
                        DisplayImage(base64Image);
                        AfterProcess();

                        ErrorMessages.InsertLog("Image displayed successfully.", System.Diagnostics.EventLogEntryType.Information);
                    }
                    catch (HttpRequestException)
                    {
                        // A network failure re-enables the controls, then goes to the outer
                        // catch, which shows and logs it.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            AfterProcess();
                        });
                        throw;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                new MessageWindow(ex.Message, "An error occurred")
                {
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.Show();
                ErrorMessages.InsertLog("An error occurred: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            });
            AfterProcess();
        }
    }

    /// <summary>
    /// Maps the extension to a media type, ignoring case: "photo.PNG" gives image/png. Extensions
    /// missing from the table, such as .bmp, fall back to application/octet-stream.
    /// </summary>
    private string GetMimeType(string filePath)
    {
        string mimeType = "application/octet-stream";
        var extension = Path.GetExtension(filePath).ToLower();
        var mimeTypes = new Dictionary<string, string>
        {
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            };

        if (mimeTypes.ContainsKey(extension))
        {
            mimeType = mimeTypes[extension];
        }
        return mimeType;
    }

    /// <summary>
    /// Finds the key by Value in the shared list and sets IsValid there. When it becomes false, the
    /// key's name is passed to CloudflareKVHelper.InvalidateApiKeyAsync without awaiting it, so the
    /// caller carries on at once.
    /// </summary>
    private async void SetIsValidForApiKey(ApiKeyInfo apiKeyInfo, bool isValid)
    {
        var keyInfo = ((App)Application.Current).ViewModel.ApiKeysList.FirstOrDefault(api => api.Value == apiKeyInfo.Value);
        if (keyInfo != null)
        {
            keyInfo.IsValid = isValid;
            if (!keyInfo.IsValid)
            {
                CloudflareKVHelper.InvalidateApiKeyAsync(keyInfo.KeyName);
            }
        }
    }

    /// <summary>
    /// Returns the first key in list order whose IsValid is set, or null when there is none.
    /// </summary>
    ApiKeyInfo GetApiKey()
    {
        return ((App)Application.Current).ViewModel.ApiKeysList.FirstOrDefault(api => api.IsValid);
    }

    /// <summary>
    /// Opens About as a non-modal window centred on this one.
    /// </summary>
    private void About_Click(object sender, RoutedEventArgs e)
    {
        var _window = new About
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        _window.Show();
    }

    /// <summary>
    /// CacheOption OnLoad makes EndInit decode the whole image, which is what allows the
    /// MemoryStream to be disposed straight after.
    /// </summary>
    private void DisplayImage(byte[] imageData)
    {
        try
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(imageData))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            ((MainViewModel)DataContext).ImgOutput = image;
        }
        catch (Exception ex)
        {
            ErrorMessages.InsertLog("Error in DisplayImage: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            throw;
        }
    }

    /// <summary>
    /// Sets the candidate as ImgInput before validating, because IsTheImageValidAsync reads the
    /// pixels from img_input.Source, not from filePath.
    /// </summary>
    async Task<bool> Init(string filePath)
    {
        var shownImage = ((MainViewModel)DataContext).ImgInput;
        ((MainViewModel)DataContext).ImgInput = new BitmapImage(new Uri(filePath));
        // Returns false when validation fails, and shows again the image shown before.
        if (!await IsTheImageValidAsync())
        {
            ((MainViewModel)DataContext).ImgInput = shownImage;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Accepts the shown image only if one is loaded, neither side exceeds 4096 pixels and it can
    /// be encoded as PNG. Each rejection shows a MessageWindow and returns false.
    /// </summary>
    public async Task<bool> IsTheImageValidAsync()
    {

        var loadedBitmap = img_input.Source as BitmapSource;
        if (loadedBitmap == null)
        {
            new MessageWindow("No image is loaded.", "Error")
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.Show();
            return false;
        }

        // Freezing makes the bitmap usable from the Task.Run thread below; an unfrozen
        // BitmapSource can be used only on the thread that created it.
        if (!loadedBitmap.IsFrozen)
        {
            loadedBitmap.Freeze();
        }

        int width = loadedBitmap.PixelWidth;
        int height = loadedBitmap.PixelHeight;

        // The image is rejected if either side is over the limit: 4096x4096 passes, but 4097x100
        // fails.
        if (width > 4096 || height > 4096)
        {
            new MessageWindow("Image resolution should be less than or equal to 4096x4096px", "Image width or height not supported")
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.Show();
            return false;
        }


        bool isValid = false;
        string errorMessage = null;

        try
        {
            // Encodes the image to PNG, writes it to a uniquely named temp file and deletes that
            // file again. Success only shows that the pixels can be encoded and written. An
            // exception inside the lambda comes out at this await and reaches the catch below.
            await Task.Run(() =>
            {
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(loadedBitmap));

                using (var memoryStream = new System.IO.MemoryStream())
                {
                    encoder.Save(memoryStream);
                    string tempDirectory = System.IO.Path.GetTempPath();
                    string uniqueGuid = Guid.NewGuid().ToString();
                    string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                    string fileName = $"input_image_{uniqueGuid}_{timestamp}.png";

                    string tempPngFilePath = System.IO.Path.Combine(tempDirectory, fileName);

                    if (System.IO.File.Exists(tempPngFilePath))
                        System.IO.File.Delete(tempPngFilePath);

                    using (var fileStream = new System.IO.FileStream(tempPngFilePath, System.IO.FileMode.Create))
                    {
                        memoryStream.Position = 0;
                        memoryStream.CopyTo(fileStream);
                    }
                    System.IO.File.Delete(tempPngFilePath);

                    isValid = true;
                }
            });
        }
        catch (Exception ex)
        {
            ErrorMessages.InsertLog("Error in converting to PNG: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            // The exception text plus a hint about supported formats becomes the message shown
            // below.
            errorMessage = ex.Message + "\nPlease try importing JPEG, JPG, PNG file formats";
            isValid = false;
        }

        if (!isValid)
        {
            new MessageWindow(errorMessage ?? "An error occurred.", "Error")
            {
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.Show();
            return false;
        }
        return true;
    }
}
