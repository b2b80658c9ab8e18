using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ExperianIntegration.Tests
{
    // Talks to the page that ./run.sh serves, as a browser does.
    public class PageTests
    {
        static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://localhost:8080/") };

        static string Decoded(string html, string pattern) =>
            WebUtility.HtmlDecode(Regex.Match(html, pattern, RegexOptions.Singleline).Groups[1].Value);

        // Posts the form back with a value in a text box and its button pressed; gives tbOutput's answer.
        static async Task<JsonElement> Validate(string textBox, string button, string value)
        {
            var page = await Client.GetStringAsync("Page.aspx");
            var fields = Regex.Matches(page, "type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            fields[textBox] = value;
            fields[button] = "Validate";
            var response = await Client.PostAsync("Page.aspx", new FormUrlEncodedContent(fields));
            var html = await response.Content.ReadAsStringAsync();
            Assert.True(double.TryParse(Decoded(html, "value=\"([^\"]*)\" name=\"tbResponseTime\""), out _));
            return JsonDocument.Parse(Decoded(html, "id=\"tbOutput\"[^>]*>(.*?)</textarea>")).RootElement;
        }

        [Fact]
        public async Task ValidateEmailShowsTheServiceAnswer()
        {
            var answer = await Validate("tbEmail", "btnValidateEmail", "someone@example.com");
            Assert.Equal("someone@example.com", answer.GetProperty("Email").GetString());
            Assert.Equal("verified", answer.GetProperty("Certainty").GetString());
        }

        [Fact]
        public async Task ValidatePhoneShowsTheServiceAnswer()
        {
            var answer = await Validate("tbPhone", "btnValidatePhone", "+61 (2) 9876-5432");
            Assert.Equal("+61298765432", answer.GetProperty("PhoneNumber").GetString());
            Assert.Equal("verified", answer.GetProperty("Certainty").GetString());
        }
    }
}
