/*
 * Checks that RssFormatter output parses back to the same values, and how EmbeddedAttachmentHelper
 * maps file extensions to MIME types.
 */
using System.Linq;
using System.Xml.Linq;
using QPulseRestService.CoreServices.Helpers;
using QPulseRestService.CoreServices.RssFeed;
using Xunit;

namespace Tests
{
    public class RssFormatterTests
    {
        [Fact]
        public void FormatRssWritesEachItemEscapedAndLeavesOutEmptyFields()
        {
            var feed = new RssFeed();
            // The ampersand and angle brackets only come back intact after parsing if FormatRss
            // escapes them.
            feed.Channel.Title = "R&D <v2>";
            feed.Channel.Items.Add(new RssItem { Title = "First", Link = "http://host/a?x=1&y=2" });
            feed.Channel.Items.Add(new RssItem { Title = "Second", Description = "" });

            var rss = XDocument.Parse(new RssFormatter().FormatRss(feed)).Root;

            Assert.Equal("R&D <v2>", (string)rss.Element("channel").Element("title"));
            var items = rss.Element("channel").Elements("item");
            Assert.Equal(new[] { "First", "Second" }, items.Select(i => (string)i.Element("title")));
            Assert.Equal("http://host/a?x=1&y=2", (string)items.First().Element("link"));
            // An empty Description is left out rather than written as an empty element, and the
            // channel link, never set, is left out too.
            Assert.Null(items.Last().Element("description"));
            Assert.Null(rss.Element("channel").Element("link"));
        }

        [Theory]
        [InlineData(".PDF", "application/pdf")]
        [InlineData("qqq", "application/x-unknown")]
        [InlineData("", "application/x-unknown")]
        public void GetMimeTypeMapsExtensions(string extension, string mimeType)
        {
            Assert.Equal(mimeType, EmbeddedAttachmentHelper.GetMimeType(extension));
        }
    }
}
