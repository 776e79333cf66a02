// Stand-in for the client framework's feature-flags and analytics clients, which send their
// requests to the gateway service through RestServiceClient.
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Autodesk.Bcg.ApplicationServices;
using Autodesk.Bcg.Net.Http;
using Autodesk.C4R.Client.Analytics;
using Autodesk.C4R.Client.Analytics.Model;
using Autodesk.C4R.Client.FeatureFlags;
using Autodesk.C4R.Client.FeatureFlags.Model;
using Unity;

namespace Autodesk.C4R.Client
{
    public class C4RClientApplication : IClientApplication
    {
        public void Register(IUnityContainer container, IDictionary<string, object> executionContext)
        {
            container.RegisterInstance<IFeatureFlagsClient>(new FeatureFlagsClient(executionContext));
            container.RegisterInstance<IAnalyticsClient>(new AnalyticsClient(executionContext));
        }
    }
}

namespace Autodesk.C4R.Client.FeatureFlags.Model
{
    public class FeatureFlagsEnabledRequest
    {
        public FeatureFlagsEnabledRequest(string featureName, string namespaceName, bool defaultValue)
        {
            FeatureName = featureName;
            NamespaceName = namespaceName;
            DefaultValue = defaultValue;
        }

        public string FeatureName { get; }
        public string NamespaceName { get; }
        public bool DefaultValue { get; }
    }

    /// <summary>
    /// The service answers "true" or "false"; any unsuccessful answer reads as false.
    /// </summary>
    public class FeatureFlagsEnabledResponse : RestServiceResponse
    {
        public bool IsEnabled
        {
            get { return IsSuccessStatusCode && bool.Parse(Content.Trim()); }
        }
    }
}

namespace Autodesk.C4R.Client.FeatureFlags
{
    public interface IFeatureFlagsClient
    {
        Task<FeatureFlagsEnabledResponse> IsEnabledAsync(FeatureFlagsEnabledRequest request);
    }

    class FeatureFlagsClient : RestServiceClient, IFeatureFlagsClient
    {
        public FeatureFlagsClient(IDictionary<string, object> executionContext) : base(executionContext)
        {
        }

        public Task<FeatureFlagsEnabledResponse> IsEnabledAsync(FeatureFlagsEnabledRequest request)
        {
            var query = new Dictionary<string, object> { { "namespace", request.NamespaceName }, { "feature", request.FeatureName } };
            return SendAsync<FeatureFlagsEnabledResponse>(HttpMethod.Get, "featureflags/enabled?" + FormEncode(query), null);
        }
    }
}

namespace Autodesk.C4R.Client.Analytics.Model
{
    public class LogAnalyticsRequest
    {
        public LogAnalyticsRequest(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }
}

namespace Autodesk.C4R.Client.Analytics
{
    public interface IAnalyticsClient
    {
        Task LogAnalytics(LogAnalyticsRequest request);
    }

    /// <summary>
    /// The task faults when the send fails or the service does not record the data.
    /// </summary>
    class AnalyticsClient : RestServiceClient, IAnalyticsClient
    {
        public AnalyticsClient(IDictionary<string, object> executionContext) : base(executionContext)
        {
        }

        public async Task LogAnalytics(LogAnalyticsRequest request)
        {
            RestServiceResponse response = await SendAsync<RestServiceResponse>(HttpMethod.Post, "analytics", request.Data).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Analytics not recorded, status is {response.StatusCode}.");
            }
        }
    }
}
