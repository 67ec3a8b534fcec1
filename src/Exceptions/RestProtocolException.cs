/*
 * Exception carrying an HTTP status code for the REST service. When the response format is XML, it
 * writes a small XHTML page showing the escaped exception message as the error body. Its
 * constructors only forward to WebProtocolException, so status, description, detail and inner
 * exception keep the base meaning, and WriteDetail is the only change. ServiceException builds
 * instances of it for the service's standard errors.
 */
using System;
using System.Xml;
using System.ServiceModel.Web;
using System.Net;
using System.Xml.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Globalization;
using System.Security;
using Microsoft.ServiceModel.Web;

namespace QPulseRestService.CoreServices.Exceptions
{
	public class RestProtocolException : WebProtocolException
	{
		/// <summary>
		/// Composite format template for the error page, with the message going into the {1} slot.
		/// Any literal brace added to this text would need doubling, or String.Format in
		/// WriteDetail throws.
		/// </summary>
		const string XhtmlFormat = 
            @"<?xml version=""1.0"" encoding=""utf-8""?><html xmlns=""http://www.w3.org/1999/xhtml"" version=""-//W3C//DTD XHTML 2.0//EN"" xml:lang=""en"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.w3.org/1999/xhtml http://www.w3.org/MarkUp/SCHEMA/xhtml2.xsd"">" +
			@"<HEAD><TITLE>Q-Pulse Document Service Request Error</TITLE></HEAD><BODY><DIV id=""content""><P><B>Error Performing Request: </B>{1}</P>" +
			@"<!-- Padding xxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxxx-->" +
			@"</DIV></BODY></html>";

		public RestProtocolException(HttpStatusCode statusCode) : base(statusCode) { }
		public RestProtocolException(HttpStatusCode statusCode, string message, Exception innerException) : base(statusCode, message, innerException) { }
		public RestProtocolException(HttpStatusCode statusCode, string statusDescription, XElement detail, bool isDetailXhtml, Exception innerException) : base(statusCode, statusDescription, detail, isDetailXhtml, innerException) { }
		public RestProtocolException(HttpStatusCode statusCode, string statusDescription, string detail, Exception innerException) : base(statusCode, statusDescription, detail, innerException) { }
		public RestProtocolException(HttpStatusCode statusCode, string statusDescription, object dataContractDetail, Exception innerException) : base(statusCode, statusDescription, dataContractDetail, innerException) { }
		public RestProtocolException(HttpStatusCode statusCode, string statusDescription, object dataContractDetail, Func<WebMessageFormat, XmlObjectSerializer> serializerFactory, Exception innerException) : base(statusCode, statusDescription, dataContractDetail, serializerFactory, innerException) { }

		/// <summary>
		/// Serialization constructor, used when the exception is rebuilt from serialized data.
		/// </summary>
		protected RestProtocolException(SerializationInfo info, StreamingContext context) : base(info, context) { }
		
		/// <summary>
		/// Writes a body only for XML. For any other format, such as JSON, nothing is written,
		/// because base.WriteDetail is not called.
		/// </summary>
		protected override void WriteDetail(XmlWriter writer, WebMessageFormat format)
		{
			if (format == WebMessageFormat.Xml)
			{
				// The message is escaped before formatting so that characters like < or & cannot
				// break the markup parsed next; for example "a<b" becomes "a&lt;b".
				String xhtml = String.Format(CultureInfo.InvariantCulture, RestProtocolException.XhtmlFormat, StatusCode.ToString(), SecurityElement.Escape(this.Message));
				// Parsing the text into an XElement drops its XML declaration and writes only the
				// html root element to the writer.
				XElement.Load(new StringReader(xhtml)).WriteTo(writer);
			}
		}
	}
}
