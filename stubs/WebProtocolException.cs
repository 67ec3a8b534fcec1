// Stand-in for the WCF REST Starter Kit's WebProtocolException (Microsoft.ServiceModel.Web): an
// exception that carries the HTTP status code of the response it becomes, and the service behaviour
// (webProtocolErrors in web.config) whose error handler turns it into that response.
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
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

        /// <summary>
        /// The detail argument is dropped in this stub, whereas the Starter Kit's exception keeps
        /// it and writes it into the error response; the same holds for the three constructors that
        /// follow.
        /// </summary>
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

        /// <summary>Writes the body of the response with WriteDetail.</summary>
        internal class DetailWriter : BodyWriter
        {
            private readonly WebProtocolException mException;

            public DetailWriter(WebProtocolException exception) : base(true)
            {
                mException = exception;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                mException.WriteDetail(writer, WebMessageFormat.Xml);
            }
        }
    }

    /// <summary>Answers a WebProtocolException with its status code and the detail it writes.</summary>
    public class WebProtocolErrorHandler : IServiceBehavior, IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return error is WebProtocolException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var exception = error as WebProtocolException;
            if (exception == null)
            {
                return;
            }
            fault = Message.CreateMessage(version, null, new WebProtocolException.DetailWriter(exception));
            var response = new HttpResponseMessageProperty { StatusCode = exception.StatusCode };
            response.Headers[HttpResponseHeader.ContentType] = "application/xhtml+xml; charset=utf-8";
            fault.Properties[HttpResponseMessageProperty.Name] = response;
            fault.Properties[WebBodyFormatMessageProperty.Name] = new WebBodyFormatMessageProperty(WebContentFormat.Xml);
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }
    }

    public class WebProtocolErrorsElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(WebProtocolErrorHandler); }
        }

        protected override object CreateBehavior()
        {
            return new WebProtocolErrorHandler();
        }
    }
}
