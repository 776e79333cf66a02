/*
 * Signs outgoing web service requests from Revit's single sign-on session. The request URL and a
 * numeric code for its HTTP method go to the SSO service, and the signed value that comes back
 * becomes the Authorization header.
 */
using System.Threading.Tasks;
using Autodesk.Bcg.Net;

namespace SkyscraperClientHost
{
    class SSOSigner : IWebServiceRequestSigner
    {
        public SSOSigner()
        {
        }

        /// <summary>
        /// A request made while the login is invalid goes out unsigned. All work is synchronous, so
        /// an already completed task is returned, and Parse throws before any header is set if the
        /// returned string is not a valid header value.
        /// </summary>
        public Task SignAsync(IRequestMetadata data, IWebServiceClientConfig config, FixedCredentials credentials)
        {
            if (Autodesk.Revit.DB.Collaborate.ManageSSO.isLoginValid())
            {
                int method = MapHttpMethodToInt(data.Method);
                string signedUrl = Autodesk.Revit.DB.Collaborate.ManageSSO.getSignedUrl(data.RequestUri.ToString(), method);
                System.Net.Http.Headers.AuthenticationHeaderValue header = System.Net.Http.Headers.AuthenticationHeaderValue.Parse(signedUrl);
                data.Headers["Authorization"] = header.ToString();
            }
            return Task.FromResult<int>(0);
        }

        /// <summary>
        /// Only GET, POST, HEAD, PUT and DELETE have codes; any other method, such as PATCH, throws
        /// out of SignAsync.
        /// </summary>
        private int MapHttpMethodToInt(System.Net.Http.HttpMethod method)
        {
            if (method == System.Net.Http.HttpMethod.Get)
            {
                return 0;
            }
            else if (method == System.Net.Http.HttpMethod.Post)
            {
                return 1;
            }
            else if (method == System.Net.Http.HttpMethod.Head)
            {
                return 2;
            }
            else if (method == System.Net.Http.HttpMethod.Put)
            {
                return 3;
            }
            else if (method == System.Net.Http.HttpMethod.Delete)
            {
                return 4;
            }
            else
            {
                throw new System.InvalidOperationException("Invalid HttpMethod passed to SSOSigner: " + method.ToString());
            }
        }
    }
}
