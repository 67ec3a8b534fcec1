/*
 * Serves document search and attachment download over HTTP. The two search operations query the
 * revisions with one status whose number, title or keywords contain the terms, and return them as
 * a UTF-8 RSS feed. The four download operations find one attachment ID of a revision and have a
 * helper write that attachment into the current HTTP response. Each operation opens a
 * ServiceSession with the principal that GetPrincipal builds from the Authorization header, and
 * takes its connection string and addresses from that session. Feed links are made by Url, which
 * fills URI templates against the session's document service path.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using QPulseRestService.CoreServices.DataContracts.Documents;
using QPulseRestService.CoreServices.Exceptions;
using QPulseRestService.CoreServices.Helpers;
using QPulseRestService.CoreServices.RssFeed;
using QPulseRestService.CoreServices.ServiceContracts;

namespace QPulseRestService.CoreServices.Services
{
    /// <summary>
    /// The document service behind Documents.svc. Every operation signs the caller in with the
    /// request's HTTP Basic credentials first.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        /// <summary>
        /// A null or empty searchTerms lists every document of the status, because the LIKE pattern
        /// then becomes "%%", which matches any non-null number, title or keywords.
        /// </summary>
        public Stream SearchActive(string searchTerms)
        {
            return Search(DocumentStatusContract.Active, searchTerms);
        }

        public Stream SearchDraft(string searchTerms)
        {
            return Search(DocumentStatusContract.Draft, searchTerms);
        }

        /// <summary>
        /// With no status and no attID, WriteAttachment picks the revision by its number and writes
        /// its index attachment, the one with IsIndex = 1.
        /// </summary>
        public void GetDocumentRevision(string number, string revision)
        {
            WriteAttachment(number, null, revision, null);
        }

        /// <summary>
        /// The status, not a revision number, picks the revision whose attachment is written.
        /// </summary>
        public void GetActiveDocumentAttachment(string number, string attID)
        {
            WriteAttachment(number, DocumentStatusContract.Active, null, attID);
        }

        public void GetDraftDocumentAttachment(string number, string attID)
        {
            WriteAttachment(number, DocumentStatusContract.Draft, null, attID);
        }

        public void GetDocumentRevisionAttachment(string number, string revision, string attID)
        {
            WriteAttachment(number, null, revision, attID);
        }

        private static Stream Search(DocumentStatusContract status, string searchTerms)
        {
            using (var session = new ServiceSession(GetPrincipal()))
            {
                bool active = status == DocumentStatusContract.Active;
                bool all = string.IsNullOrEmpty(searchTerms);
                // rssLink is the feed's own address and is given to every item. With no terms it
                // is the list template, which takes no values.
                string rssLink = all
                    ? Url(session, active ? DocumentUriTemplates.ActiveDocumentList : DocumentUriTemplates.DraftDocumentList)
                    : Url(session, active ? DocumentUriTemplates.SearchActiveDocuments : DocumentUriTemplates.SearchDraftDocuments, searchTerms);

                var feed = new RssFeed.RssFeed();
                // The status is written by its enum name, so an empty search for Active gives
                // "Active documents" and Draft with "pump" gives: Draft documents matching "pump".
                feed.Channel.Title = all ? status + " documents" : string.Format("{0} documents matching \"{1}\"", status, searchTerms);
                feed.Channel.Link = session.QPulseWebAddress;
                feed.Channel.Description = string.Format("The {0} documents whose number, title or keywords contain the search terms", status.ToString().ToLower());

                const string sql = "SELECT DocumentNumber, RevisionNumber, Title FROM DocumentRevision WHERE Status = @Status AND (DocumentNumber LIKE @Terms OR Title LIKE @Terms OR Keywords LIKE @Terms) ORDER BY DocumentNumber";
                using (var conn = new SqlConnection(session.ConnectionString))
                {
                    var comm = new SqlCommand(sql, conn);
                    // The status is sent as the enum's integer value, so the Status column must
                    // hold the same numbers as DocumentStatusContract.
                    comm.Parameters.AddWithValue("@Status", (int)status);
                    // Only the ends are wrapped in %, so LIKE wildcards typed in the terms keep
                    // their meaning: "a_c" also matches "abc".
                    comm.Parameters.AddWithValue("@Terms", "%" + searchTerms + "%");
                    conn.Open();
                    using (SqlDataReader reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetString needs a non-null value in all three columns; a NULL raises
                            // an exception and the whole search fails.
                            string number = reader.GetString(0), revision = reader.GetString(1), title = reader.GetString(2);
                            // For number "QP-1", revision "2", PermaLink binds the
                            // DocumentRevision template with both values, while Link binds the
                            // active or draft document template with the number alone.
                            feed.Channel.Items.Add(new RssItem
                            {
                                Title = number + " " + title,
                                Description = string.Format("{0}: document {1}, revision {2}", title, number, revision),
                                PermaLink = Url(session, DocumentUriTemplates.DocumentRevision, number, revision),
                                Link = Url(session, active ? DocumentUriTemplates.ActiveDocument : DocumentUriTemplates.DraftDocument, number),
                                RssLink = rssLink
                            });
                        }
                    }
                }

                // The operation returns a raw Stream, so the RSS content type must be set on the
                // outgoing WCF response before returning.
                WebOperationContext.Current.OutgoingResponse.ContentType = "application/rss+xml";
                return new MemoryStream(Encoding.UTF8.GetBytes(new RssFormatter().FormatRss(feed)));
            }
        }

        /// <summary>
        /// Writes attachment attID (without one, the index attachment) of the document's revision
        /// with the given status, or else with the given revision number
        /// </summary>
        private static void WriteAttachment(string number, DocumentStatusContract? status, string revision, string attID)
        {
            using (var session = new ServiceSession(GetPrincipal()))
            {
                // id stays 0 when no attID is given; it is sent as @ID only when attID is present.
                int id = 0;
                // A non-integer attID such as "x" is rejected before the database is queried.
                if (attID != null && !int.TryParse(attID, out id))
                {
                    throw ServiceException.InvalidParameter("attID", "It must be a whole number.");
                }

                // The query is built from three parts. For Draft with attID "5" it ends in
                // "r.Status = @Status AND a.ID = @ID", so an attachment is found only if it
                // belongs to a revision of that number that matches.
                string sql = "SELECT a.ID FROM RevisionAttachmentItem a INNER JOIN DocumentRevision r ON r.ID = a.RevisionID WHERE r.DocumentNumber = @Number"
                    + (status.HasValue ? " AND r.Status = @Status" : " AND r.RevisionNumber = @Revision")
                    + (attID == null ? " AND a.IsIndex = 1" : " AND a.ID = @ID");
                object found;
                using (var conn = new SqlConnection(session.ConnectionString))
                {
                    var comm = new SqlCommand(sql, conn);
                    // A null is sent as DBNull.Value, because a parameter whose Value is null is
                    // not sent at all.
                    comm.Parameters.AddWithValue("@Number", (object)number ?? DBNull.Value);
                    if (status.HasValue)
                    {
                        comm.Parameters.AddWithValue("@Status", (int)status.Value);
                    }
                    else
                    {
                        comm.Parameters.AddWithValue("@Revision", (object)revision ?? DBNull.Value);
                    }
                    if (attID != null)
                    {
                        comm.Parameters.AddWithValue("@ID", id);
                    }
                    conn.Open();
                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // matches.
                    found = comm.ExecuteScalar();
                }

                if (found == null)
                {
                    // Without attID the missing item is reported as the document; with attID it is
                    // reported as the attachment.
                    throw attID == null ? ServiceException.NotFound("document", number) : ServiceException.NotFound("attachment", attID);
                }

                // The cast needs RevisionAttachmentItem.ID to be an int column.
                id = (int)found;
                // The attachment's type decides which helper method writes it into the response of
                // HttpContext.Current.
                if (EmbeddedAttachmentHelper.GetAttachmentType(id) == AttachmentType.Embedded)
                {
                    EmbeddedAttachmentHelper.WriteAttachmentToResponse(id, HttpContext.Current);
                }
                else
                {
                    EmbeddedAttachmentHelper.WriteFileSystemFileToResponse(id, HttpContext.Current);
                }
            }
        }

        /// <summary>
        /// The request's HTTP Basic credentials; without them, an empty user name
        /// </summary>
        private static CustomPrincipal GetPrincipal()
        {
            string header = WebOperationContext.Current.IncomingRequest.Headers[HttpRequestHeader.Authorization];
            // The scheme is matched case-insensitively. A missing header or any other scheme gives
            // an empty password as well as an empty user name.
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return new CustomPrincipal(string.Empty, string.Empty);
            }
            // Substring(6) drops "Basic ". Splitting into at most two parts keeps colons in the
            // password, so decoded "bob:a:b" gives user "bob" and password "a:b". Text without a
            // colon gives an empty password, and text that is not valid Base64 makes
            // Convert.FromBase64String throw.
            string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
            return new CustomPrincipal(credentials[0], credentials.Length > 1 ? credentials[1] : string.Empty);
        }

        /// <summary>
        /// The service's URL of a template in <see cref="DocumentUriTemplates"/>, its values filled in
        /// </summary>
        private static string Url(IServiceSession session, string template, params string[] values)
        {
            // The "/" appended to the base keeps its last path segment when the template is
            // resolved against it. BindByPosition fills the template's variables in order and
            // escapes them, and it needs as many values as the template has variables.
            return new UriTemplate(template).BindByPosition(new Uri(session.DocumentServicePath + "/"), values).AbsoluteUri;
        }
    }
}
