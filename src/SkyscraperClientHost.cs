/*
 * Connects Revit to a feature-flag and analytics service through a client framework wired with a
 * Unity container. Initialize must run first: it builds an execution context from the product
 * version, registers the SSO signer and empty credentials, registers the client application,
 * fetches both clients and picks the service namespace from the gateway host. IsEnabled and
 * LogAnalyticsRequest check the initialized flag and fall back to a default or to doing nothing
 * when it is false. Initialize and IsEnabled catch exceptions, log them to the journal and return
 * a fallback value.
 */
using Autodesk.Bcg;
using Autodesk.Bcg.ApplicationServices;
using Autodesk.Bcg.Configuration;
using Autodesk.Bcg.Net;
using Autodesk.Bcg.Net.Http;
using Autodesk.C4R.Client;
using Autodesk.C4R.Client.Analytics;
using Autodesk.C4R.Client.Analytics.Model;
using Autodesk.C4R.Client.FeatureFlags;
using Autodesk.C4R.Client.FeatureFlags.Model;
using Autodesk.Revit.C4R;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SkyscraperClientHost
{
    class SkyscraperClientHost : ISkyscraperClient
    {
        /// <summary>
        /// These are the four namespace URNs that GuessAcmNamespace chooses between; the production
        /// one is also the fallback whenever the gateway cannot be read.
        /// </summary>
        static readonly string _namespaceNameDev = "urn:adsk.skyscraper.stg1";
        static readonly string _namespaceNameStg = "urn:adsk.skyscraper.stg";
        static readonly string _namespaceNamePrd = "urn:adsk.skyscraper.prd";
        static readonly string _namespaceNameQA = "urn:adsk.skyscraper.qa";

        /// <summary>
        /// Set only at the end of a successful Initialize; a second call then returns false instead
        /// of registering again.
        /// </summary>
        private bool m_initialized = false;
        private IFeatureFlagsClient m_featureFlagsClient;
        private IAnalyticsClient m_analyticsClient;
        private bool m_isDebug = false;
        /// <summary>
        /// Static, so CurrentNamespace is shared by all instances; it stays null until an
        /// Initialize call succeeds.
        /// </summary>
        private static string _currentNamespace;
        public SkyscraperClientHost()
        {
        }

        /// <summary>
        /// Returns true only on the first successful call. Any exception, from reading the version
        /// file to registering with the container, is logged with all its inner messages and yields
        /// false with m_initialized still unset.
        /// </summary>
        public bool Initialize()
        {
            if (m_initialized)
            {
                return false;
            }

            try
            {
                Util.VersionConfig config = Util.UPIUtilitySCH.GetUPIConfig();
                // Each non-empty version part is added with a leading dash, so Release "R1", an
                // empty Master and Build "7.0.1" give the tenant "C4R-R1-7.0.1", and three empty
                // parts give just "C4R". A null part, which FileVersion can produce, throws on
                // Trim and makes Initialize return false.
                string tenantVersion = "";
                if (config.Release.Trim().Length > 0)
                {
                    tenantVersion += "-" + config.Release.Trim();
                }
                if (config.Master.Trim().Length > 0)
                {
                    tenantVersion += "-" + config.Master.Trim();
                }
                if (config.Build.Trim().Length > 0)
                {
                    tenantVersion += "-" + config.Build.Trim();
                }

                var executionContextProperties = new Dictionary<string, object>
                {
                    {"consumer_src", "REVIT"},
                    {"context_tenant", "C4R" + tenantVersion },
                };

                if (m_isDebug)
                {
                    EndpointElement gateway = Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
                    SimpleLog.Message("GatewayEndpoint", gateway.Host + "/" + gateway.Path);
                }

                var nullCredentials = new NullCredentials();
                var ssoSigner = new SSOSigner();
                var unityContainer = Context.Container;

                // The signer and credentials go in under fixed names before the application is
                // registered and the clients are fetched, so they are already in the container
                // when those steps run.
                unityContainer.RegisterInstance<IWebServiceRequestSigner>("GatewaySigner", ssoSigner);
                unityContainer.RegisterInstance<IWebServiceCredentials>("GatewayCredentials", nullCredentials);

                Instance.RegisterApplication<C4RClientApplication>(executionContextProperties);
                m_featureFlagsClient = Context.GetFeatureFlagsClient();
                m_analyticsClient = Context.GetAnalyticsClient();
                m_initialized = true;
                // GuessAcmNamespace handles its own errors, so this last step cannot turn a
                // finished setup into a false result.
                _currentNamespace = GuessAcmNamespace();
                return true;
            }
            catch (Exception e)
            {
                SimpleLog.Message("SkyscraperClientHost", ExceptionMessageUtility.FullMessage(e));
                return false;
            }
        }

        private void HandleLogin()
        {
            
        }

        /// <summary>
        /// Returns defaultValue when the client is not initialized, when the call throws, when no
        /// answer comes within 10 seconds, or when CheckRequestSuccess rejects the response;
        /// otherwise it returns the service's answer. The caller's thread blocks for up to the full
        /// timeout.
        /// </summary>
        public bool IsEnabled(string featureName, string namespaceName, string userId, bool defaultValue)
        {
            SimpleLog.Message("SkyscraperClientHost.IsEnabled","Input arguments: " + featureName + " " + namespaceName + " " + userId + " " + defaultValue.ToString());

            var request = new FeatureFlagsEnabledRequest(featureName, namespaceName, defaultValue);
            if (!m_initialized)
            {
                SimpleLog.Message("SkyscraperClientHost.IsEnabled", "C4R not initialized, returning default value.",m_isDebug);
                return defaultValue;
            }
            Task<FeatureFlagsEnabledResponse> task = null;
            try
            {
                task = m_featureFlagsClient.IsEnabledAsync(request);
                // Wait rethrows a faulted or cancelled task as an AggregateException, which the
                // catch below turns into the default, so CheckRequestSuccess mainly catches
                // non-success status codes here.
                var taskSucceeded = task.Wait(10 * 1000);
                if (!taskSucceeded)
                {
                    SimpleLog.Message("SkyscraperClientHost.IsEnabled", "Timeout error, returning default value: " + defaultValue.ToString(),m_isDebug);
                    return defaultValue;
                }
                if (!CheckRequestSuccess("SkyscraperClientHost.IsEnabled", "is enabled", task))
                {
                    SimpleLog.Message("SkyscraperClientHost.IsEnabled", "Error encountered, returning default value: " + defaultValue.ToString(),m_isDebug);
                    return defaultValue;
                }
            }
            catch (Exception e)
            {
                string exceptionMessage = "Exception: " + ExceptionMessageUtility.FullMessage(e);
                SimpleLog.Message("SkyscraperClientHost.IsEnabled", exceptionMessage, m_isDebug);
                return defaultValue;
            }
            return task.Result.IsEnabled;
        }

        /// <summary>
        /// Logs every property and then sends them without waiting. The caller returns before the
        /// request finishes, and a failed send is only noted in the journal.
        /// </summary>
        public void LogAnalyticsRequest(IDictionary<string, string> analyticsProperties)
        {
            bool oldDebug = m_isDebug;
            m_isDebug = false;
            if(analyticsProperties != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (string propertyKey in analyticsProperties.Keys)
                {
                    builder.AppendLine(propertyKey + ": " + analyticsProperties[propertyKey]);
                }
                string analyticsPropertiesLogMessage = "AnalyticsProperties:" + Environment.NewLine + builder.ToString();
                SimpleLog.Message("SkyscraperClientHost.LogAnalyticsRequest", analyticsPropertiesLogMessage);
            }

            if (!m_initialized)
            {
                SimpleLog.Message("SkyscraperClientHost.LogAnalyticsRequest", "C4R client not initialized, returning...",m_isDebug);
                return;
            }

            // IDictionary keys are unique, so Add cannot meet a duplicate here; a null map sends
            // an empty payload.
            var data = new Dictionary<String, Object>();
            if (analyticsProperties != null)
            {
                foreach (string propertyKey in analyticsProperties.Keys)
                {
                    data.Add(propertyKey, analyticsProperties[propertyKey]);
                }
            }

            var request = new LogAnalyticsRequest(data);
            var task = m_analyticsClient.LogAnalytics(request);
            // NotOnRanToCompletion together with NotOnCanceled leaves only the faulted case, so
            // this runs only when sending fails; ExecuteSynchronously runs it on the thread that
            // completes the task.
            task.ContinueWith(t =>
            {
                string message = "";
                if(t.Exception != null)
                {
                    message ="Exception: " + t.Exception.Message;
                }
                SimpleLog.Message("SkyscraperClientHost.LogAnalytics", message,m_isDebug);
                return;
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            m_isDebug = oldDebug;
        }

        private IList<BimHub> MapJsonApiHubs(IList<BimHub> fluentHubs)
        {
            var result = new List<BimHub>();

            foreach (var hub in fluentHubs)
            {
                string v1Name = null;
                string v1Id = null;
                string v1ProjectId = null;

                result.Add(new BimHub(v1ProjectId, v1Name, v1Id));
            }

            return result;
        }

        public GetBimHubsResponse GetHubs()
        {
            return new GetBimHubsResponse(BimResponseCode.Success, new List<BimHub>() { new BimHub("jsonApiData1", "jsonApi-extracted name1", "jsonApi-extracted id1"), new BimHub("jsonApiData2", "jsonApi-extracted name2", "jsonApi-extracted id2") });
        }

        /// <summary>
        /// Checks the lower-cased gateway host for "dev", then "staging", then "qa", so a host
        /// containing both "dev" and "qa" gets the dev value. A missing gateway, a missing host, no
        /// match or any exception all give the production namespace.
        /// </summary>
        private static string GuessAcmNamespace()
        {
            try
            {
                EndpointElement gateway = Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway");
                if (gateway == null || gateway.Host == null)
                {
                    return _namespaceNamePrd;
                }

                if (gateway.Host.ToLower().Contains("dev"))
                {
                    return _namespaceNameDev;
                }
                else if(gateway.Host.ToLower().Contains("staging"))
                {
                    return _namespaceNameStg;
                }
                else if (gateway.Host.ToLower().Contains("qa"))
                {
                    return _namespaceNameQA;
                }
                return _namespaceNamePrd;
            }
            catch (Exception e)
            {
                SimpleLog.Message("SkyscraperClientHost", $"Error getting gateway endpoint. {e.Message}");
                return _namespaceNamePrd;
            }
        }

        /// <summary>
        /// Logs the reason and returns false for a cancelled task, a faulted task or a response
        /// with a non-success status; otherwise it returns true, including for a null response.
        /// Call it only on a finished task, because reading Result on an unfinished one blocks.
        /// </summary>
        public static bool CheckRequestSuccess<TResponse>(string caller, string action, Task<TResponse> task) where TResponse : RestServiceResponse
        {
            if (task.IsCanceled)
            {
                SimpleLog.Message(caller, $"Unable to {action}, request cancelled.");
                return false;
            }

            if (task.IsFaulted)
            {
                if (task.Exception != null)
                {
                    // Logs the first inner exception instead of the AggregateException wrapper, so
                    // the real failure type shows.
                    Exception e = task.Exception;
                    if (task.Exception.InnerException != null)
                    {
                        e = task.Exception.InnerException;
                    }
                    SimpleLog.Message(caller, $"Unable to {action}, {e.GetType().FullName}: '{e.Message}'");
                }
                else
                {
                    SimpleLog.Message(caller, $"Unable to {action}, task fauled.");
                }

                return false;
            }

            var response = task.Result;
            if (response != null && !response.IsSuccessStatusCode)
            {
                if (response.Request != null && response.Request.Metadata != null)
                {
                    SimpleLog.Message(caller, $"CorrelationId: {response.Request.Metadata.CorrelationId} - Unable to {action}, status is {response.StatusCode}.");
                }
                else
                {
                    SimpleLog.Message(caller, $"Unable to {action}, status is {response.StatusCode}.");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Holds the namespace chosen by the last successful Initialize, and is null before that.
        /// </summary>
        public static string CurrentNamespace
        {
            get
            {
                return _currentNamespace;
            }
        }
    }
}
