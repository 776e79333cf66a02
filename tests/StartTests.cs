using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.Bcg.Configuration;
using Autodesk.Revit.C4R;
using Autodesk.Revit.UI;
using SkyscraperClientHost.Util;
using Xunit;

namespace SkyscraperClientHost.Tests
{
    public class StartTests
    {
        static readonly string AddInFolder = Path.GetDirectoryName(typeof(SkyscraperClientHostApplication).Assembly.Location);

        [Fact]
        public void StartupRegistersTheClientAndShutdownUnregistersIt()
        {
            using (var run = new HostRun())
            {
                Assert.Equal(Result.Succeeded, run.StartupResult);
                Assert.IsType<SkyscraperClientHost>(run.Client);
                Assert.Contains("Initialize Success: True", run.Journal);

                // HostRun.Dispose calls OnShutdown again, so a second shutdown must not throw
                // either.
                Assert.Equal(Result.Succeeded, run.Application.OnShutdown(run.UIApplication));
                Assert.Null(Skyscraper.Client);
            }
        }

        [Fact]
        public void InitializeReportsTrueOnlyOnce()
        {
            var host = new SkyscraperClientHost();
            Assert.True(host.Initialize());
            Assert.False(host.Initialize());
        }

        [Fact]
        public void GetHubsReturnsTheHeldHubs()
        {
            using (var run = new HostRun())
            {
                GetBimHubsResponse hubs = run.Client.GetHubs();
                Assert.Equal(BimResponseCode.Success, hubs.ResponseCode);
                Assert.Equal(new[] { "jsonApi-extracted id1", "jsonApi-extracted id2" }, new[] { hubs.Hubs[0].Id, hubs.Hubs[1].Id });
            }
        }

        /// <summary>
        /// dev maps to stg1, staging to stg and qa to qa; any other host, or no Gateway entry at
        /// all, gives prd.
        /// </summary>
        [Theory]
        [InlineData("gateway-dev.example.com", "urn:adsk.skyscraper.stg1")]
        [InlineData("gateway-staging.example.com", "urn:adsk.skyscraper.stg")]
        [InlineData("gateway-qa.example.com", "urn:adsk.skyscraper.qa")]
        [InlineData("gateway.example.com", "urn:adsk.skyscraper.prd")]
        [InlineData(null, "urn:adsk.skyscraper.prd")]
        public void NamespaceIsGuessedFromTheGatewayHost(string host, string expected)
        {
            EndpointCollection endpoints = Settings.EndpointSettings.Endpoints;
            EndpointElement gateway = endpoints.GetEndpoint("Gateway");
            // The shared entry is removed and the same object put back in finally, because later
            // tests need it with the port HostRun sets.
            endpoints.Remove(gateway);
            if (host != null)
            {
                endpoints.Add(new EndpointElement { Name = "Gateway", Host = host, Path = gateway.Path });
            }
            try
            {
                Assert.True(new SkyscraperClientHost().Initialize());
                Assert.Equal(expected, SkyscraperClientHost.CurrentNamespace);
            }
            finally
            {
                // Removing by key returns false without throwing when the null case added nothing.
                endpoints.Remove("Gateway");
                endpoints.Add(gateway);
            }
        }

        [Fact]
        public void UpiConfigGivesReleaseMasterAndTheAddInFileVersion()
        {
            VersionConfig config = UPIUtilitySCH.GetUPIConfig();
            Assert.Equal("2027", config.Release);
            Assert.Equal("main", config.Master);
            // Build must match the add-in assembly's file version and never be empty.
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(UPIUtilitySCH).Assembly.Location).FileVersion, config.Build);
            Assert.NotEmpty(config.Build);
        }

        [Fact]
        public void ListedAssembliesLoadFromTheAddInFolder()
        {
            // LoadLocalLibraries is private and reached by name; renaming it makes GetMethod
            // return null and Invoke throw.
            MethodInfo resolve = typeof(SkyscraperClientHostApplication).GetMethod("LoadLocalLibraries", BindingFlags.NonPublic | BindingFlags.Instance);
            var application = new SkyscraperClientHostApplication();

            // The full display name resolves by its simple name to the DLL in the add-in folder.
            var loaded = (Assembly)resolve.Invoke(application, new object[] { new ResolveEventArgs("Autodesk.Bcg, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null") });
            Assert.Equal(Path.Combine(AddInFolder, "Autodesk.Bcg.dll"), loaded.Location);
            // A name that only starts with a listed one gives null, so the match is exact.
            Assert.Null(resolve.Invoke(application, new object[] { new ResolveEventArgs("Autodesk.BcgX, Version=0.0.0.0") }));
        }
    }
}
