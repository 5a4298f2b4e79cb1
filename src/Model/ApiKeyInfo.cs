namespace AIPhotoUpscaler.Model
{
    /// <summary>
    /// Keys kept after the splash screen's checks; IsValid is always set to true when added.
    /// </summary>
    public class ApiKeyInfo
    {
        public string KeyName { get; set; }      // e.g. "apiKey1"
        public string Value { get; set; }        // The actual key value
        public bool IsValid { get; set; }        // Whether it is valid
    }
}
