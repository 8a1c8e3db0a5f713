/*
 * Tests the JSON converters for SingleImage and AdaptiveImage, the three contract resolvers,
 * parsing of a list property's Value, and how HttpUtilities finds the host and protocol. The
 * converter test checks reading in either letter case, the exact written form, and round trips.
 * The HttpUtilities test uses a stub request to show that forwarded headers override the request's
 * own url and connection.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Models.Properties;
using BrivoTra.Episerver.AdaptiveImages.Net;
using BrivoTra.Episerver.AdaptiveImages.Shell.Json;
using Newtonsoft.Json;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class JsonTests
    {
        /// <summary>
        /// A list property type as a site declares one.
        /// </summary>
        private class SingleImageList : ImagePropertyList<SingleImagePropertyListItem>
        {
        }

        [Fact]
        public void Converters_ReadCamelAndPascalCase_WriteCamelCase_AndRoundTrip()
        {
            var pascal = JsonConvert.DeserializeObject<SingleImage>("{\"Id\":\"1\",\"Provider\":\"p\",\"Width\":1600,\"Top\":0.25,\"AlternateText\":\"A\"}", new SingleImageConverter());
            var camel = JsonConvert.DeserializeObject<SingleImage>("{\"id\":\"1\",\"provider\":\"p\",\"width\":1600,\"top\":0.25,\"alternateText\":\"A\"}", new SingleImageConverter());
            Assert.True(pascal.Equals(camel));
            Assert.Equal((0.25, 1600, "A"), (camel.Top, camel.Width, camel.AlternateText));
            // ToJson writes camelCase keys in alphabetical order. Unset crop edges are written as
            // null and an unset height as 0.
            Assert.Equal("{\"alternateText\":\"A\",\"bottom\":null,\"filename\":null,\"height\":0,\"id\":\"1\",\"left\":null,\"provider\":\"p\",\"right\":null,\"top\":0.25,\"width\":1600}", camel.ToJson());

            var adaptiveImage = new AdaptiveImage { Large = camel, Medium = new SingleImage { Id = "2", Provider = "p" }, Small = new SingleImage() };
            var read = JsonConvert.DeserializeObject<AdaptiveImage>(adaptiveImage.ToJson(), new AdaptiveImageConverter());
            // Reading back the written JSON gives an equal object and writes identical JSON again.
            Assert.True(read.Equals(adaptiveImage));
            Assert.Equal(adaptiveImage.ToJson(), JsonConvert.SerializeObject(read, new AdaptiveImageConverter()));

            var edges = JsonConvert.DeserializeObject<SingleImage>("{\"top\":0,\"left\":0.25,\"bottom\":1,\"right\":1}", new SingleImageConverter());
            // Edge values of 0 and 1 are read as real values, not as absent ones.
            Assert.Equal(new double?[] { 0, 0.25, 1, 1 }, new[] { edges.Top, edges.Left, edges.Bottom, edges.Right });

            var largeOnly = JsonConvert.DeserializeObject<AdaptiveImage>("{\"large\":" + camel.ToJson() + "}", new AdaptiveImageConverter());
            Assert.True(largeOnly.Large.Equals(camel));
            // A missing size reads as null, yet ToJson still writes a medium object whose fields
            // are null.
            Assert.Null(largeOnly.Medium);
            Assert.Contains("\"medium\":{\"alternateText\":null,", largeOnly.ToJson());

            var asset = new { Width = 1, filename = "a.jpg" };
            // The anonymous type has properties "Width" and "filename". Camel and lower case give
            // "width" and "filename", and title case gives "Width" and "Filename".
            Assert.Equal("{\"width\":1,\"filename\":\"a.jpg\"}", JsonConvert.SerializeObject(asset, new JsonSerializerSettings { ContractResolver = new CamelCaseContractResolver() }));
            Assert.Equal("{\"Width\":1,\"Filename\":\"a.jpg\"}", JsonConvert.SerializeObject(asset, new JsonSerializerSettings { ContractResolver = new TitleCaseContractResolver() }));
            Assert.Equal("{\"width\":1,\"filename\":\"a.jpg\"}", JsonConvert.SerializeObject(asset, new JsonSerializerSettings { ContractResolver = new LowerCaseContractResolver() }));

            // Value holds the list as a JSON string, and List parses it into items.
            var list = new SingleImageList { Value = "[{\"image\":" + camel.ToJson() + "}]" };
            Assert.True(list.List[0].Image.Equals(camel));
        }

        /// <summary>
        /// Overrides only what HttpUtilities reads here: headers, the url and whether the
        /// connection is secure.
        /// </summary>
        private class Request : HttpRequestBase
        {
            public override NameValueCollection Headers { get; } = new NameValueCollection();
            public override Uri Url => new Uri("http://example.org:8080/page");
            public override bool IsSecureConnection => false;
        }

        [Fact]
        public void HttpUtilities_GiveHostAndPortAndProtocol_HonouringForwardedHeaders()
        {
            var request = new Request();
            // The port is kept because 8080 is not the default for http.
            Assert.Equal("example.org:8080", HttpUtilities.GetDomainAndPort(request));
            Assert.Equal("http", HttpUtilities.GetProtocol(request));

            // X-Original-Host replaces host and port together, and X-Forwarded-Proto replaces the
            // protocol taken from the connection.
            request.Headers["X-Original-Host"] = "www.example.org";
            request.Headers["X-Forwarded-Proto"] = "https";
            Assert.Equal("www.example.org", HttpUtilities.GetDomainAndPort(request));
            Assert.Equal("https", HttpUtilities.GetProtocol(request));
        }
    }
}
