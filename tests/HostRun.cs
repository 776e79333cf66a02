using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Autodesk.Bcg.Configuration;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.C4R;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.Revit.UI;
using Gateway;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkyscraperClientHost.Tests
{
    /// <summary>
    /// The add-in started as the host program starts it, with the journal kept, and the gateway
    /// service on a free loopback port that the Gateway endpoint points at.
    /// </summary>
    sealed class HostRun : IDisposable
    {
        readonly StringWriter m_journal = new StringWriter();

        /// <summary>
        /// Everything OnStartup may use is set before it is called: the Gateway host, the running
        /// service and the sign-in state.
        /// </summary>
        public HostRun(bool signedIn = true)
        {
            int port = FreePort();
            // Settings are static, so this changes the Gateway host for every later test in the
            // process; the assembly attribute above keeps tests from running at once.
            Settings.EndpointSettings.Endpoints.GetEndpoint("Gateway").Host = "127.0.0.1:" + port;
            // "flags.txt" is relative, so it is looked up in the test process's current directory.
            Service = new GatewayService(port, "flags.txt", AnalyticsLog);
            ManageSSO.SignedIn = signedIn;
            UIApplication = new UIControlledApplication(new ControlledApplication(m_journal));
            Application = new SkyscraperClientHostApplication();
            StartupResult = Application.OnStartup(UIApplication);
        }

        public GatewayService Service { get; }
        public string AnalyticsLog { get; } = Path.GetTempFileName();
        public UIControlledApplication UIApplication { get; }
        public SkyscraperClientHostApplication Application { get; }
        public Result StartupResult { get; }
        public ISkyscraperClient Client => Skyscraper.Client;

        public string Journal
        {
            // WriteJournalComment locks the same writer, so reading here never interleaves with a
            // write.
            get { lock (m_journal) return m_journal.ToString(); }
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart, about 5 s in all, and returns the last read even if
        /// expected never showed, so the caller's assertion reports the miss.
        /// </summary>
        public static string WaitFor(Func<string> read, string expected)
        {
            for (int i = 0; i < 100 && !read().Contains(expected); i++)
            {
                Thread.Sleep(50);
            }
            return read();
        }

        /// <summary>
        /// Binding port 0 makes the OS pick a free loopback port; it is released so the service can
        /// bind it.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Application.OnShutdown(UIApplication);
            Service.Dispose();
            // File.Delete does not throw when the file is already gone.
            File.Delete(AnalyticsLog);
        }
    }
}
