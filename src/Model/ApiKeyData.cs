/*
 * Holds one key record read from storage; every field, including the validity flag, arrives as
 * text.
 */
namespace AIPhotoUpscaler.Model
{
    public class ApiKeyData
    {
        public string isValid { get; set; }
        public string dateInvalidation { get; set; }
        public string email { get; set; }
        public string ip { get; set; }
        public string apiKey { get; set; }
    }
}
