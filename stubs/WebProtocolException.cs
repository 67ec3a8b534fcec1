// Stand-in for the WCF REST Starter Kit's WebProtocolException (Microsoft.ServiceModel.Web): an
// exception that carries the HTTP status code of the response it becomes.
using System;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel.Web;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.ServiceModel.Web
{
    public class WebProtocolException : Exception
    {
        public WebProtocolException(HttpStatusCode statusCode) : this(statusCode, statusCode.ToString(), (Exception)null) { }

        public WebProtocolException(HttpStatusCode statusCode, string message, Exception innerException) : base(message, innerException)
        {
            StatusCode = statusCode;
        }

        public WebProtocolException(HttpStatusCode statusCode, string statusDescription, XElement detail, bool isDetailXhtml, Exception innerException) : this(statusCode, statusDescription, innerException) { }
        public WebProtocolException(HttpStatusCode statusCode, string statusDescription, string detail, Exception innerException) : this(statusCode, statusDescription, innerException) { }
        public WebProtocolException(HttpStatusCode statusCode, string statusDescription, object dataContractDetail, Exception innerException) : this(statusCode, statusDescription, innerException) { }
        public WebProtocolException(HttpStatusCode statusCode, string statusDescription, object dataContractDetail, Func<WebMessageFormat, XmlObjectSerializer> serializerFactory, Exception innerException) : this(statusCode, statusDescription, innerException) { }

        protected WebProtocolException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>Writes the body of the error response.</summary>
        protected virtual void WriteDetail(XmlWriter writer, WebMessageFormat format)
        {
        }
    }
}
