/*
 * Checks that the two JSON models are read the way the app reads them: ApiKeyData through
 * System.Text.Json by exact field names, and ApiResponse through Newtonsoft.Json with default
 * naming, down to the decoded image bytes.
 */
using System;
using AIPhotoUpscaler.Model;
using Newtonsoft.Json;
using Xunit;

namespace AIPhotoUpscaler.Tests
{
    public class ModelTests
    {
        [Fact]
        public void StoredKeyValueIsReadByExactFieldNamesAsTheSplashScreenReadsIt()
        {
            string content = "{\"isValid\":\"false\",\"dateInvalidation\":\"2026-01-02T03:04:05\",\"email\":\"a@b.example\",\"ip\":\"192.0.2.1\",\"apiKey\":\"k1\"}";

            var obj = System.Text.Json.JsonSerializer.Deserialize<ApiKeyData>(content);

            Assert.Equal("false", obj.isValid);
            Assert.Equal("2026-01-02T03:04:05", obj.dateInvalidation);
            Assert.Equal("a@b.example", obj.email);
            Assert.Equal("192.0.2.1", obj.ip);
            Assert.Equal("k1", obj.apiKey);

            // System.Text.Json matches names case-sensitively by default, so "IsValid" does not
            // fill isValid and that field stays null.
            var wrongCase = System.Text.Json.JsonSerializer.Deserialize<ApiKeyData>("{\"IsValid\":\"true\",\"apiKey\":\"k2\"}");
            Assert.Null(wrongCase.isValid);
        }

        [Fact]
        public void UpscalerReplyDecodesToTheImageBytesAsTheMainWindowReadsIt()
        {
            byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            string responseContent = "{\"code\":0,\"image_id\":\"i1\",\"msg\":\"ok\",\"request_id\":\"r1\",\"result_base64\":\"" + Convert.ToBase64String(image) + "\"}";
            // DefaultNamingStrategy keeps member names as written, so result_base64 in the JSON
            // maps to the field of the same name.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver
                {
                    NamingStrategy = new Newtonsoft.Json.Serialization.DefaultNamingStrategy()
                }
            };

            var base64Image = Convert.FromBase64String(
                        JsonConvert.DeserializeObject<ApiResponse>(responseContent, settings).result_base64);

            // Equality compares the arrays element by element, so encoding to base64 and decoding
            // back must return each byte.
            Assert.Equal(image, base64Image);
        }
    }
}
