/*
 * Drives the page served at localhost:8080 over plain HTTP and checks the JSON it returns.
 * Validate fetches the page, copies its hidden fields, fills one text box, names the pressed
 * button, posts back, and reads tbResponseTime and tbOutput out of the returned HTML.
 * CallPageMethod posts a one-field JSON body to Page.aspx/{method} and unwraps the "d" property.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace ExperianIntegration.Tests
{
    // Talks to the page that ./run.sh serves, as a browser does.
    public class PageTests
    {
        /// <summary>
        /// One client is shared by every test, and relative paths such as Page.aspx resolve against
        /// its base address.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://localhost:8080/") };

        /// <summary>
        /// Returns the first capture group of the first match, HTML-decoded. With no match the
        /// group is empty, so the caller's TryParse fails or its JSON parse throws. Singleline lets
        /// the pattern cross the newlines inside the textarea.
        /// </summary>
        static string Decoded(string html, string pattern) =>
            WebUtility.HtmlDecode(Regex.Match(html, pattern, RegexOptions.Singleline).Groups[1].Value);

        // Posts the form back with a value in a text box and its button pressed; gives tbOutput's answer.
        static async Task<JsonElement> Validate(string textBox, string button, string value)
        {
            var page = await Client.GetStringAsync("Page.aspx");
            // Only inputs written in the order type, name, id, value are picked up. ToDictionary
            // throws if two hidden fields share a name.
            var fields = Regex.Matches(page, "type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // The indexer adds the key when it is absent, so the text box and button need not
            // already be among the hidden fields.
            fields[textBox] = value;
            fields[button] = "Validate";
            var response = await Client.PostAsync("Page.aspx", new FormUrlEncodedContent(fields));
            var html = await response.Content.ReadAsStringAsync();
            // The pattern expects value before name. The test fails unless the response time
            // parses as a number.
            Assert.True(double.TryParse(Decoded(html, "value=\"([^\"]*)\" name=\"tbResponseTime\""), out _));
            // The lazy group stops at the first closing textarea tag, and the decoded text must be
            // valid JSON.
            return JsonDocument.Parse(Decoded(html, "id=\"tbOutput\"[^>]*>(.*?)</textarea>")).RootElement;
        }

        // Calls a page method as the page's script does; gives its result.
        static async Task<JsonElement> CallPageMethod(string method, string parameter, string value)
        {
            var body = JsonContent.Create(new Dictionary<string, string> { [parameter] = value });
            var response = await Client.PostAsync("Page.aspx/" + method, body);
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("d");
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
            // The punctuation and spaces are stripped: "+61 (2) 9876-5432" comes back as
            // "+61298765432".
            Assert.Equal("+61298765432", answer.GetProperty("PhoneNumber").GetString());
            Assert.Equal("verified", answer.GetProperty("Certainty").GetString());
        }

        [Fact]
        public async Task TypingAnAddressListsSuggestions()
        {
            var result = await CallPageMethod("GetAddressSugestions", "request", "smith fitz");
            var suggestion = Assert.Single(result.GetProperty("Results").EnumerateArray());
            Assert.Equal("10 Smith Street, Fitzroy VIC 3065", suggestion.GetProperty("Suggestion").GetString());
            // Suggestion links point at the address service on port 8081, which the next test
            // follows.
            Assert.StartsWith("http://localhost:8081/capture/address/v2/format?", suggestion.GetProperty("Link").GetString());
            Assert.Contains("Fitzroy", result.GetProperty("Response").GetString());
            Assert.True(result.GetProperty("Elapsed").GetDouble() > 0);
        }

        [Fact]
        public async Task PickingASuggestionShowsTheFormattedAddress()
        {
            var suggestions = await CallPageMethod("GetAddressSugestions", "request", "hay perth");
            var link = suggestions.GetProperty("Results")[0].GetProperty("Link").GetString();
            var result = await CallPageMethod("GetAddressByLink", "link", link);
            var lines = result.GetProperty("Properties").EnumerateArray()
                .Select(p => p.GetProperty("Key").GetString() + ": " + p.GetProperty("Value").GetString());
            Assert.Contains("addressLine1: 8 Hay Street", lines);
            Assert.Contains("postalCode: 6000", lines);
            Assert.True(result.GetProperty("Elapsed").GetDouble() > 0);
        }

        [Fact]
        public async Task EmptyQueryAndLinkOutsideTheAddressServiceGiveNull()
        {
            var empty = await CallPageMethod("GetAddressSugestions", "request", " ");
            var otherHost = await CallPageMethod("GetAddressByLink", "link", "http://127.0.0.1:8081/capture/address/v2/format?country=AUS&id=0");
            Assert.Equal(JsonValueKind.Null, empty.ValueKind);
            Assert.Equal(JsonValueKind.Null, otherHost.ValueKind);
        }
    }
}
