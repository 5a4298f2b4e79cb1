/*
 * Carries a service reply: a numeric status code, message, request and image identifiers, and a
 * base64 result.
 */
namespace AIPhotoUpscaler.Model
{
    public class ApiResponse
    {
        public int code { get; set; }
        public string image_id { get; set; }
        public string msg { get; set; }
        public string request_id { get; set; }
        public string result_base64 { get; set; }
    }
}
