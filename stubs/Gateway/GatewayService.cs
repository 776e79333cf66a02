// Stand-in for the gateway service: an HTTP server on 127.0.0.1 that answers feature flags from a
// data file of "namespace feature enabled" lines and appends each analytics request to a log file.
// Usage: Gateway <port> <flags file> <analytics log>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Gateway
{
    public class GatewayService : IDisposable
    {
        readonly HttpListener m_listener = new HttpListener();
        readonly string m_flagsFile;
        readonly string m_analyticsLog;

        public GatewayService(int port, string flagsFile, string analyticsLog)
        {
            m_flagsFile = flagsFile;
            m_analyticsLog = analyticsLog;
            m_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            m_listener.Start();
            Task.Run(() => Serve());
        }

        static void Main(string[] args)
        {
            new GatewayService(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"Gateway service on 127.0.0.1:{args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    response.StatusCode = (int)Answer(context.Request, out string body);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        HttpStatusCode Answer(HttpListenerRequest request, out string body)
        {
            body = "";
            if (request.Headers["Authorization"] == null)
            {
                return HttpStatusCode.Unauthorized;
            }
            string executionContext = WebUtility.UrlDecode(request.Headers["X-Execution-Context"]);
            if (request.HttpMethod == "GET" && request.Url.AbsolutePath.EndsWith("/featureflags/enabled"))
            {
                string[] flag = File.ReadAllLines(m_flagsFile).Select(line => line.Split(' ')).FirstOrDefault(f => f.Length == 3
                    && f[0] == request.QueryString["namespace"] && f[1] == request.QueryString["feature"]);
                if (flag == null)
                {
                    return HttpStatusCode.NotFound;
                }
                body = flag[2];
                return HttpStatusCode.OK;
            }
            if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/analytics"))
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    string data = WebUtility.UrlDecode(reader.ReadToEnd());
                    lock (this)
                    {
                        File.AppendAllText(m_analyticsLog, $"context: {executionContext} data: {data}{Environment.NewLine}");
                    }
                }
                return HttpStatusCode.NoContent;
            }
            return HttpStatusCode.NotFound;
        }
    }
}
