// Stand-in for the client framework: its container, endpoint settings, request signing types and
// the REST client that sends each request, signed, to the Gateway endpoint.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Autodesk.Bcg.Configuration;
using Autodesk.Bcg.Net;
using Autodesk.C4R.Client.Analytics;
using Autodesk.C4R.Client.FeatureFlags;
using Unity;

namespace Autodesk.Bcg
{
    public static class Context
    {
        public static IUnityContainer Container { get; } = new UnityContainer();

        public static IFeatureFlagsClient GetFeatureFlagsClient()
        {
            return Container.Resolve<IFeatureFlagsClient>();
        }

        public static IAnalyticsClient GetAnalyticsClient()
        {
            return Container.Resolve<IAnalyticsClient>();
        }
    }
}

namespace Autodesk.Bcg.ApplicationServices
{
    /// <summary>
    /// An application of the framework; registering it puts its clients in the container.
    /// </summary>
    public interface IClientApplication
    {
        void Register(IUnityContainer container, IDictionary<string, object> executionContext);
    }

    public static class Instance
    {
        public static void RegisterApplication<T>(IDictionary<string, object> executionContext) where T : IClientApplication, new()
        {
            new T().Register(Context.Container, executionContext);
        }
    }
}

namespace Autodesk.Bcg.Configuration
{
    public class EndpointElement
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }
    }

    public class EndpointCollection : KeyedCollection<string, EndpointElement>
    {
        /// <summary>
        /// Null for a name that the settings do not list.
        /// </summary>
        public EndpointElement GetEndpoint(string name)
        {
            return Contains(name) ? this[name] : null;
        }

        protected override string GetKeyForItem(EndpointElement item)
        {
            return item.Name;
        }
    }

    public class EndpointSettings
    {
        public EndpointCollection Endpoints { get; } = new EndpointCollection();
    }

    /// <summary>
    /// Read once from endpoints.xml beside this assembly.
    /// </summary>
    public static class Settings
    {
        public static EndpointSettings EndpointSettings { get; } = Load();

        static EndpointSettings Load()
        {
            var settings = new EndpointSettings();
            string folder = System.IO.Path.GetDirectoryName(typeof(Settings).Assembly.Location);
            foreach (XElement endpoint in XDocument.Load(System.IO.Path.Combine(folder, "endpoints.xml")).Root.Elements("endpoint"))
            {
                settings.Endpoints.Add(new EndpointElement { Name = (string)endpoint.Attribute("name"), Host = (string)endpoint.Attribute("host"), Path = (string)endpoint.Attribute("path") });
            }
            return settings;
        }
    }
}

namespace Autodesk.Bcg.Diagnostics
{
    public static class ExceptionRenderer
    {
        /// <summary>
        /// One line for the exception and one for each inner exception, outermost first.
        /// </summary>
        public static string DescribeException(Exception e)
        {
            var builder = new StringBuilder();
            for (; e != null; e = e.InnerException)
            {
                builder.AppendLine(e.GetType().FullName + ": " + e.Message);
            }
            return builder.ToString();
        }
    }
}

namespace Autodesk.Bcg.Net
{
    public interface IRequestMetadata
    {
        HttpMethod Method { get; }
        Uri RequestUri { get; }
        IDictionary<string, string> Headers { get; }
        string CorrelationId { get; }
    }

    public interface IWebServiceClientConfig
    {
        EndpointElement Endpoint { get; }
    }

    public class FixedCredentials
    {
    }

    public interface IWebServiceCredentials
    {
        FixedCredentials GetCredentials();
    }

    /// <summary>
    /// Gives no credentials, so the signer alone authorizes a request.
    /// </summary>
    public class NullCredentials : IWebServiceCredentials
    {
        public FixedCredentials GetCredentials()
        {
            return null;
        }
    }

    public interface IWebServiceRequestSigner
    {
        Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials);
    }
}

namespace Autodesk.Bcg.Net.Http
{
    public class RequestMetadata : IRequestMetadata
    {
        public RequestMetadata(HttpMethod method, Uri requestUri)
        {
            Method = method;
            RequestUri = requestUri;
            Headers["X-Correlation-Id"] = CorrelationId;
        }

        public HttpMethod Method { get; }
        public Uri RequestUri { get; }
        public IDictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public string CorrelationId { get; } = Guid.NewGuid().ToString();
    }

    public class RestServiceRequest
    {
        public IRequestMetadata Metadata { get; set; }
    }

    public class RestServiceResponse
    {
        public RestServiceRequest Request { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; }

        public bool IsSuccessStatusCode
        {
            get { return (int)StatusCode >= 200 && (int)StatusCode < 300; }
        }
    }

    /// <summary>
    /// Sends requests to the Gateway endpoint with the execution context, signed by the signer and
    /// credentials registered as "GatewaySigner" and "GatewayCredentials". A failure to connect
    /// faults the task.
    /// </summary>
    public abstract class RestServiceClient : IWebServiceClientConfig
    {
        static readonly HttpClient sm_httpClient = new HttpClient();
        readonly IDictionary<string, object> m_executionContext;

        protected RestServiceClient(IDictionary<string, object> executionContext)
        {
            m_executionContext = executionContext;
        }

        public EndpointElement Endpoint
        {
            get { return Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway"); }
        }

        protected async Task<T> SendAsync<T>(HttpMethod method, string relativeUri, IDictionary<string, object> data) where T : RestServiceResponse, new()
        {
            var metadata = new RequestMetadata(method, new Uri($"http://{Endpoint.Host}/{Endpoint.Path}/{relativeUri}"));
            metadata.Headers["X-Execution-Context"] = FormEncode(m_executionContext);
            var signer = Context.Container.Resolve<IWebServiceRequestSigner>("GatewaySigner");
            var credentials = Context.Container.Resolve<IWebServiceCredentials>("GatewayCredentials");
            await signer.SignAsync(metadata, this, credentials.GetCredentials()).ConfigureAwait(false);

            var message = new HttpRequestMessage(method, metadata.RequestUri);
            foreach (var header in metadata.Headers)
            {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            if (data != null)
            {
                message.Content = new StringContent(FormEncode(data), Encoding.UTF8, "application/x-www-form-urlencoded");
            }
            using (HttpResponseMessage response = await sm_httpClient.SendAsync(message).ConfigureAwait(false))
            {
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new T { Request = new RestServiceRequest { Metadata = metadata }, StatusCode = response.StatusCode, Content = content };
            }
        }

        protected static string FormEncode(IDictionary<string, object> values)
        {
            return string.Join("&", values.Select(v => WebUtility.UrlEncode(v.Key) + "=" + WebUtility.UrlEncode(Convert.ToString(v.Value))));
        }
    }
}
