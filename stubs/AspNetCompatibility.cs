// Stand-in for what Mono's WCF lacks of ASP.NET compatibility mode: HttpContext.Current inside an
// operation, and void operations that write the ASP.NET response themselves. The module lets one
// request at a time into the service and remembers its HttpContext; the service behaviour
// (aspNetCompatibility in web.config) puts that context on the operation's thread, flushes the
// response after a void operation and swallows the error that Mono's empty reply then raises.
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Web;

namespace Stubs
{
    public class AspNetCompatibilityModule : IHttpModule
    {
        private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

        internal static HttpContext Context { get; private set; }

        public void Init(HttpApplication application)
        {
            application.PreRequestHandlerExecute += (sender, e) =>
            {
                Gate.Wait();
                Context = application.Context;
            };
            application.EndRequest += (sender, e) =>
            {
                if (Context == application.Context)
                {
                    Context = null;
                    Gate.Release();
                }
            };
        }

        public void Dispose() { }
    }

    public class AspNetCompatibilityBehavior : IServiceBehavior, IErrorHandler
    {
        [ThreadStatic]
        private static bool sResponseWritten;

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Insert(0, this);
                foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
                {
                    foreach (DispatchOperation operation in endpoint.DispatchRuntime.Operations)
                    {
                        // Null for the operation of Mono's own help page endpoint.
                        OperationDescription description = serviceDescription.Endpoints[0].Contract.Operations.Find(operation.Name);
                        operation.CallContextInitializers.Add(new CallContext(description != null && description.SyncMethod.ReturnType == typeof(void)));
                    }
                }
            }
        }

        public bool HandleError(Exception error)
        {
            return sResponseWritten;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) { }
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        private class CallContext : ICallContextInitializer
        {
            private readonly bool mIsVoid;

            public CallContext(bool isVoid)
            {
                mIsVoid = isVoid;
            }

            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                sResponseWritten = false;
                HttpContext.Current = AspNetCompatibilityModule.Context;
                return null;
            }

            public void AfterInvoke(object correlationState)
            {
                if (mIsVoid)
                {
                    HttpContext.Current.Response.Flush();
                    sResponseWritten = true;
                }
                HttpContext.Current = null;
            }
        }
    }

    public class AspNetCompatibilityElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get { return typeof(AspNetCompatibilityBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new AspNetCompatibilityBehavior();
        }
    }
}
