/*
 * Serves revision attachments over HTTP, looking each one up by ID in RevisionAttachmentItem with
 * a connection string taken from the current thread's BacchusIdentity. GetAttachmentType reads the
 * IsEmbedded flag so a caller can choose a writer. WriteAttachmentToResponse streams bytes stored
 * in the row in 1024-byte chunks. WriteFileSystemFileToResponse instead redirects, transmits a
 * file from disk after drive-letter mapping, or writes an HTML page with a link. Both writers set
 * the content type through GetMimeType, and every database method throws on the identity cast if
 * the principal's identity is of another type.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.Collections;
using System.IO;
using System.Xml;
using CSLA.Data;
using OblaVo.Bacchus.BusinessObjects.Common;
using QPulseRestService.CoreServices.Exceptions;

namespace QPulseRestService.CoreServices.Helpers
{
	public class EmbeddedAttachmentHelper
	{
		/// <summary>
		/// Number of bytes read from FileData per GetBytes call and written per BinaryWrite; the
		/// read loop treats a full read of exactly this size as "more may follow".
		/// </summary>
		private const int ChunkSize = 1024;
		/// <summary>
		/// Streams the FileData column of one row into the response. An unknown ID writes nothing
		/// apart from the final Flush and raises no error.
		/// </summary>
		public static void WriteAttachmentToResponse(int id, HttpContext context)
		{
			string sql = "SELECT Extension, DisplayFileName, FileData FROM RevisionAttachmentItem WHERE ID = @ID";
			BacchusIdentity identity = (BacchusIdentity)Thread.CurrentPrincipal.Identity;
			SqlConnection conn = new SqlConnection(identity.Connection.ConnectionString);
			SqlCommand comm = new SqlCommand(sql, conn);
			comm.Parameters.AddWithValue("@ID", id);

			// Open is called before the try, so a failed Open skips the finally; once the
			// connection is open, Close runs even when writing throws.
			conn.Open();
			try
			{
				// SequentialAccess requires columns to be read in select order, so Extension and
				// DisplayFileName are read before GetBytes reads FileData at index 2.
				SqlDataReader reader = comm.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.SequentialAccess);

				if (reader == null)
				{
					return;
				}

				if (reader.Read())
				{
					// With buffering off, each chunk is sent to the client as it is written
					// instead of being held until the whole file is read.
					context.Response.Buffer = false;
					context.Response.Clear();

					// Remove any response data.
					context.Response.ClearHeaders();
					context.Response.ClearContent();
					context.Response.ContentType = GetMimeType((string)reader["Extension"]);
					context.Response.AddHeader("Content-Disposition", "inline; filename=\"" + (string)reader["DisplayFileName"] + "\"");

					byte[] buffer = new byte[ChunkSize];
					long numBytes = 0;
					long byteCount;

					// Reads from offset numBytes until a read returns fewer than ChunkSize bytes.
					// For 2500 bytes, two reads of 1024 are written in full, then a read of 452
					// ends the loop. A length that is an exact multiple of 1024 ends with a read
					// of 0, which writes nothing more.
					while ((byteCount = reader.GetBytes(2, numBytes, buffer, 0, ChunkSize)) == ChunkSize)
					{
						context.Response.BinaryWrite(buffer);
						numBytes += ChunkSize;
					}

					// The tail is copied into an array of its exact size, because BinaryWrite
					// sends the whole array and the rest of buffer still holds bytes from the
					// previous chunk.
					if (byteCount > 0)
					{
						byte[] buffer2 = new byte[byteCount];
						Array.Copy(buffer, 0, buffer2, 0, byteCount);
						context.Response.BinaryWrite(buffer2);
					}
				}
			}
			finally
			{
				conn.Close();
			}
			context.Response.Flush();
		}

		/// <summary>
		/// Maps an extension to a MIME type regardless of case and dots, so ".PDF" and "pdf" both
		/// give application/pdf. Every dot is removed, so "tar.gz" is looked up as "targz". An
		/// empty or unlisted extension gives application/x-unknown, and the table is rebuilt on
		/// every call.
		/// </summary>
		public static string GetMimeType(string fileExtension)
		{
			fileExtension = fileExtension.ToLower().Replace(".", "").Trim();
			if (fileExtension == string.Empty)
			{
				return "application/x-unknown";
			}
			Hashtable mimeTypes = new Hashtable();
			mimeTypes.Add("gif", "image/gif");
			mimeTypes.Add("jpg", "image/jpeg");
			mimeTypes.Add("jpeg", "image/jpeg");
			mimeTypes.Add("jpe", "image/jpeg");
			mimeTypes.Add("tif", "image/tiff");
			mimeTypes.Add("tiff", "image/tiff");
			mimeTypes.Add("doc", "application/msword");
			mimeTypes.Add("rtf", "application/rtf");
			mimeTypes.Add("xls", "application/x-excel");
			mimeTypes.Add("ppt", "application/ms-powerpoint");
			mimeTypes.Add("pdf", "application/pdf");
			mimeTypes.Add("zip", "application/zip");
			mimeTypes.Add("bin", "application/octet-stream");
			mimeTypes.Add("exe", "application/octet-stream");
			mimeTypes.Add("class", "application/octet-stream");
			mimeTypes.Add("dll", "application/octet-stream");
			mimeTypes.Add("ps", "application/postscript");
			mimeTypes.Add("rdf", "application/rdf+xml");
			mimeTypes.Add("js", "application/x-javascript");
			mimeTypes.Add("swf", "application/x-shockwave-flash");
			mimeTypes.Add("crt", "application/x-x509-ca-cert");
			mimeTypes.Add("xhtml", "application/xhtml+xml");
			mimeTypes.Add("xht", "application/xhtml+xml");
			mimeTypes.Add("xml", "application/xml");
			mimeTypes.Add("xsl", "application/xml");
			mimeTypes.Add("dtd", "application/xml-dtd");
			mimeTypes.Add("xslt", "application/xslt+xml");
			mimeTypes.Add("au", "audio/basic");
			mimeTypes.Add("snd", "audio/basic");
			mimeTypes.Add("mid", "audio/midi");
			mimeTypes.Add("midi", "audio/midi");
			mimeTypes.Add("mpga", "audio/mpeg");
			mimeTypes.Add("mp2", "audio/mpeg");
			mimeTypes.Add("mp3", "audio/mpeg");
			mimeTypes.Add("aiff", "audio/x-aiff");
			mimeTypes.Add("aif", "audio/x-aiff");
			mimeTypes.Add("aifc", "audio/x-aiff");
			mimeTypes.Add("m3u", "audio/x-mpegurl");
			mimeTypes.Add("ram", "audio/x-pn-realaudio");
			mimeTypes.Add("rm", "audio/x-pn-realaudio");
			mimeTypes.Add("rpm", "audio/x-pn-realaudio-plugin");
			mimeTypes.Add("ra", "audio/x-realaudio");
			mimeTypes.Add("wav", "audio/x-wav");
			mimeTypes.Add("bmp", "image/bmp");
			mimeTypes.Add("png", "image/png");
			mimeTypes.Add("ico", "image/x-icon");
			mimeTypes.Add("css", "text/css");
			mimeTypes.Add("shtml", "text/html");
			mimeTypes.Add("html", "text/html");
			mimeTypes.Add("htm", "text/html");
			mimeTypes.Add("asc", "text/plain");
			mimeTypes.Add("txt", "text/plain");
			mimeTypes.Add("mpeg", "video/mpeg");
			mimeTypes.Add("mpg", "video/mpeg");
			mimeTypes.Add("mpe", "video/mpeg");
			mimeTypes.Add("qt", "video/quicktime");
			mimeTypes.Add("mov", "video/quicktime");
			mimeTypes.Add("avi", "video/x-msvideo");

			mimeTypes.Add("docm", "application/vnd.ms-word.document.macroEnabled.12");
			mimeTypes.Add("docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document");
			mimeTypes.Add("dotm", "application/vnd.ms-word.template.macroEnabled.12");
			mimeTypes.Add("dotx", "application/vnd.openxmlformats-officedocument.wordprocessingml.template");
			mimeTypes.Add("potm", "application/vnd.ms-powerpoint.template.macroEnabled.12");
			mimeTypes.Add("potx", "application/vnd.openxmlformats-officedocument.presentationml.template");
			mimeTypes.Add("ppam", "application/vnd.ms-powerpoint.addin.macroEnabled.12");
			mimeTypes.Add("ppsm", "application/vnd.ms-powerpoint.slideshow.macroEnabled.12");
			mimeTypes.Add("ppsx", "application/vnd.openxmlformats-officedocument.presentationml.slideshow");
			mimeTypes.Add("pptm", "application/vnd.ms-powerpoint.presentation.macroEnabled.12");
			mimeTypes.Add("pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation");
			mimeTypes.Add("xlam", "application/vnd.ms-excel.addin.macroEnabled.12");
			mimeTypes.Add("xlsb", "application/vnd.ms-excel.sheet.binary.macroEnabled.12");
			mimeTypes.Add("xlsm", "application/vnd.ms-excel.sheet.macroEnabled.12");
			mimeTypes.Add("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
			mimeTypes.Add("xltm", "application/vnd.ms-excel.template.macroEnabled.12");
			mimeTypes.Add("xltx", "application/vnd.openxmlformats-officedocument.spreadsheetml.template");

			if (mimeTypes.ContainsKey(fileExtension))
			{
				return mimeTypes[fileExtension].ToString();
			}
			else
			{
				return "application/x-unknown";
			}
		}

		/// <summary>
		/// Swaps a path's drive letter for a prefix read from DriveMappings.xml in the application
		/// root, found by GetElementById on the letter. GetElementById matches only attributes
		/// declared as ID type, for example by a DTD. The path is upper-cased even when the file is
		/// absent. For example, with mapping text T for drive P, "p:\docs\a.pdf" becomes T followed
		/// by "DOCS\A.PDF".
		/// </summary>
		private static string MapPath(HttpContext context, string filePath)
		{
			filePath = filePath.ToUpper();
			XmlDocument doc = new XmlDocument();

			// No drive mappings, abort.
			if (!File.Exists(context.Request.PhysicalApplicationPath + "/DriveMappings.xml"))
			{
				return filePath;
			}

			doc.Load(context.Request.PhysicalApplicationPath + "/DriveMappings.xml");
			string drive = filePath.Substring(0, 1);
			string uncPath = string.Empty;

			XmlElement element = doc.GetElementById(drive);
			if (element != null && element.InnerText != string.Empty)
			{
				uncPath = element.InnerText.Trim();
			}
			if (uncPath != string.Empty)
			{
				filePath = filePath.Replace(drive + ":\\", uncPath);
			}
			return filePath;
		}

		/// <summary>
		/// Serves a linked attachment by its stored AbsolutePath, and an unknown ID throws the
		/// NotFound exception. When both display name and extension are empty, the stored path is
		/// used as a redirect target. Otherwise the path is mapped, then either the file is
		/// transmitted or an HTML page links to it.
		/// </summary>
		public static void WriteFileSystemFileToResponse(int id, HttpContext context)
		{
			// Get the remote location out of the DB. :/
			string sql = "SELECT AbsolutePath, DisplayFileName, Extension FROM RevisionAttachmentItem WHERE ID = @ID";
			BacchusIdentity identity = (BacchusIdentity)Thread.CurrentPrincipal.Identity;
			SqlConnection conn = new SqlConnection(identity.Connection.ConnectionString);
			SqlCommand comm = new SqlCommand(sql, conn);
			comm.Parameters.AddWithValue("@ID", id);
			string remoteLocation;
			string displayFileName;
			string extension;
			try
			{
				conn.Open();
				SqlDataReader sdr = comm.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.SequentialAccess);
				// Columns are read by index in select order, as SequentialAccess requires.
				using (SafeDataReader reader = new SafeDataReader(sdr))
				{
					if (!reader.Read())
					{
						throw ServiceException.NotFound("attachment", id.ToString());
					}
					remoteLocation = reader.GetString(0);
					displayFileName = reader.GetString(1);
					extension = reader.GetString(2);
					reader.Close();
				}
			}
			finally
			{
				conn.Close();
			}

			if (string.IsNullOrEmpty(displayFileName) && string.IsNullOrEmpty(extension))
			{
				// Redirect with false does not end the request, so this return is what stops the
				// code below from running.
				HttpContext.Current.Response.Redirect(remoteLocation, false);
				return;
			}

			// Mapping comes after the redirect check, so redirect targets keep their stored form
			// while mapped paths come back upper-cased.
			remoteLocation = EmbeddedAttachmentHelper.MapPath(context, remoteLocation);

			// Attempt to read the file from the server.
			// If we can, transmit directly, otherwise spit redirect link.
			if (File.Exists(remoteLocation))
			{
				FileInfo file = new FileInfo(remoteLocation);
				context.Response.Buffer = false;
				context.Response.Clear();
				context.Response.AddHeader("Content-Length", file.Length.ToString());
				context.Response.ContentType = EmbeddedAttachmentHelper.GetMimeType(extension);
				// The filename is sent unquoted, so spaces become underscores; "My File.pdf" is
				// sent as My_File.pdf.
				displayFileName = string.IsNullOrEmpty(displayFileName) ? string.Empty : displayFileName.Replace(" ", "_");
				context.Response.AddHeader("Content-Disposition", "inline; filename=" + displayFileName);
				// TransmitFile writes the file to the response without loading it into application
				// memory, and Content-Length was already set from FileInfo.
				context.Response.TransmitFile(remoteLocation);
			}
			else
			{
				context.Response.Clear();
				context.Response.ContentType = "text/html";
				context.Response.Write("<html>");
				context.Response.Write("<body><font face=tahoma size=2>");
				context.Response.Write("<p>The Q-Pulse server does not have direct access to this file.</p>");
				context.Response.Write("<p>You may wish to contact your system administrator to configure WAN access.</p>");
				context.Response.Write("<p>If you have access to the appropriate network location you can access it directly using the link below.</p>");
				context.Response.Write("<a href=\"");
				// Path and name are encoded before being written into the link, so quotes or < in
				// them cannot change the page markup.
				context.Response.Write(HttpUtility.HtmlAttributeEncode(remoteLocation));
				context.Response.Write("\">");
				context.Response.Write(HttpUtility.HtmlEncode(displayFileName));
				context.Response.Write("</a>");
				context.Response.Write("</font></body></html>");
			}
		}

		/// <summary>
		/// Reads the IsEmbedded flag for one attachment: true gives Embedded and false gives
		/// Linked. For an ID with no row, ExecuteScalar returns null and the cast to bool throws.
		/// </summary>
		public static AttachmentType GetAttachmentType(int id)
		{
			string sql = "SELECT IsEmbedded FROM RevisionAttachmentItem WHERE ID = @ID";
			BacchusIdentity identity = (BacchusIdentity)Thread.CurrentPrincipal.Identity;
			SqlConnection conn = new SqlConnection(identity.Connection.ConnectionString);
			SqlCommand comm = new SqlCommand(sql, conn);
			comm.Parameters.AddWithValue("@ID", id);
			try
			{
				conn.Open();
				var result = (bool)comm.ExecuteScalar();
				return result ? AttachmentType.Embedded : AttachmentType.Linked;
			}
			finally
			{
				conn.Close();
			}
		}
	}
}
