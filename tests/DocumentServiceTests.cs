/*
 * Exercises the document service end to end over HTTP against the sample data served at 127.0.0.1.
 * Each test sends a GET through one shared client, with Basic credentials for bob unless told
 * otherwise, and checks the status, content type, headers or body. Get takes either a path
 * relative to the documents base URL or a full URL, so links read from a feed can be followed. The
 * client does not follow redirects, so a 302 and its Location header stay visible to the tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>Documents.svc over HTTP, as scripts/start serves it with the sample data.</summary>
    public class DocumentServiceTests
    {
        private const string Documents = "http://127.0.0.1/Documents.svc/documents/";
        /// <summary>
        /// Redirects stay off so GetActiveDocumentAttachmentRedirectsToALinkedUrl sees the 302
        /// itself, not the page it points to; the one client is shared by all tests.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>
        /// Passing null for credentials sends no Authorization header at all, which the first error
        /// case relies on.
        /// </summary>
        private static HttpResponseMessage Get(string url, string credentials = "bob:bob-pw")
        {
            // For example "active?terms=manual" becomes the base URL plus that path, while an
            // absolute link taken from a feed is sent unchanged.
            var request = new HttpRequestMessage(HttpMethod.Get, url.StartsWith("http") ? url : Documents + url);
            if (credentials != null)
            {
                // Basic authentication carries "user:password" as UTF-8 bytes in base64.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            }
            // Blocking on Result keeps each test synchronous.
            return Client.SendAsync(request).Result;
        }

        private static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void SearchActiveListsMatchingDocumentsWhoseLinksFetchThem()
        {
            var response = Get("active?terms=manual");
            Assert.Equal("application/rss+xml", response.Content.Headers.ContentType.MediaType);
            // Single also fails if the search for "manual" matches more than one document.
            var item = Assert.Single(XDocument.Parse(Body(response)).Descendants("item"));
            Assert.Equal("QM-001 Quality Manual", (string)item.Element("title"));
            // Both the guid and the link of the item must fetch the same document text.
            foreach (string link in new[] { (string)item.Element("guid"), (string)item.Element("link") })
            {
                // The links name this machine, which Mono resolves to its network address, where
                // nginx does not listen.
                string text = Body(Get(new UriBuilder(link) { Host = "127.0.0.1" }.Uri.ToString()));
                Assert.Equal(2800, text.Length);
                Assert.StartsWith("Quality manual, revision B.", text);
            }
        }

        [Fact]
        public void SearchDraftWithoutTermsListsAllDrafts()
        {
            var rss = XDocument.Parse(Body(Get("draft")));
            // Comparing the whole sequence means exactly one draft may exist, and it must be this
            // one.
            Assert.Equal(new[] { "CL-003 Supplier Audit Checklist" }, rss.Descendants("item").Select(i => (string)i.Element("title")));
        }

        [Fact]
        public void GetDocumentRevisionWritesTheIndexAttachmentOfAnObsoleteRevision()
        {
            var response = Get("revision?number=QM-001&revision=A");
            Assert.Equal("text/plain", response.Content.Headers.ContentType.MediaType);
            // The file name is built from the document title and the requested revision letter.
            Assert.Equal("inline; filename=\"Quality Manual A.txt\"", response.Content.Headers.GetValues("Content-Disposition").Single());
            Assert.Equal("Quality manual, revision A.", Body(response));
        }

        [Fact]
        public void GetActiveDocumentAttachmentRedirectsToALinkedUrl()
        {
            var response = Get("active/attachment?number=PR-002");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("http://intranet.example/procedures/calibration", response.Headers.Location.ToString());
        }

        [Fact]
        public void GetDraftDocumentAttachmentWritesTheDraftsIndexAttachment()
        {
            var response = Get("draft/attachment?number=CL-003");
            Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("%PDF-1.4 checklist", Body(response));
        }

        [Fact]
        public void GetDocumentRevisionAttachmentWritesALinkedFileOrALinkToAMissingOne()
        {
            // attID picks one attachment of the revision; attachment 3 is a file that is present.
            Assert.StartsWith("Appendix to the quality manual", Body(Get("revision/attachment?number=QM-001&revision=B&attID=3")));

            var missing = Get("revision/attachment?number=QM-001&revision=B&attID=4");
            Assert.Equal("text/html", missing.Content.Headers.ContentType.MediaType);
            // A linked file that cannot be found comes back as an HTML page linking to the stored
            // file name instead.
            Assert.Contains("OLD-FORMS.DOC\">Old forms.doc</a>", Body(missing));
        }

        [Theory]
        [InlineData("active", null, HttpStatusCode.Unauthorized, "User  could not be authenticated")]
        [InlineData("active", "bob:wrong", HttpStatusCode.Unauthorized, "User bob could not be authenticated")]
        [InlineData("active/attachment?number=NONE", "bob:bob-pw", HttpStatusCode.NotFound, "Specified document (NONE) not found or access denied.")]
        [InlineData("active/attachment?number=QM-001&attID=x", "bob:bob-pw", HttpStatusCode.BadRequest, "The value supplied for attID is invalid.")]
        public void ErrorsAreXhtmlPagesWithTheirStatus(string url, string credentials, HttpStatusCode status, string message)
        {
            var response = Get(url, credentials);
            Assert.Equal(status, response.StatusCode);
            // Root.Value joins all the text of the XHTML page, so the message may sit in any
            // element.
            Assert.Contains(message, XDocument.Parse(Body(response)).Root.Value);
        }
    }
}
