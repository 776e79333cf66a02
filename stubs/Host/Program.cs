// Stand-in for the CAD host program. It loads the application add-in that a manifest names,
// starts it, makes the calls that its command line names on the client registered with the
// collaboration module, prints the journal and each answer, and shuts the add-in down.
// Usage: Host <manifest> [--signed-out] [--flag feature namespace userId default]
//                        [--analytics key=value ...] [--hubs]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.C4R;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.Revit.UI;

namespace Host
{
    static class Program
    {
        static void Main(string[] args)
        {
            string manifest = Path.GetFullPath(args[0]);
            XElement addIn = XDocument.Load(manifest).Root.Elements("AddIn").First(e => (string)e.Attribute("Type") == "Application");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly")));
            var application = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"));
            var uiApplication = new UIControlledApplication(new ControlledApplication(Console.Out));
            ManageSSO.SignedIn = !args.Contains("--signed-out");

            Console.WriteLine("OnStartup: " + application.OnStartup(uiApplication));
            ISkyscraperClient client = Skyscraper.Client;
            for (int i = 1; client != null && i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--flag":
                        Console.WriteLine("IsEnabled: " + client.IsEnabled(args[i + 1], args[i + 2], args[i + 3], bool.Parse(args[i + 4])));
                        i += 4;
                        break;
                    case "--analytics":
                        var properties = new Dictionary<string, string>();
                        for (; i + 1 < args.Length && !args[i + 1].StartsWith("--"); i++)
                        {
                            string[] property = args[i + 1].Split(new[] { '=' }, 2);
                            properties[property[0]] = property[1];
                        }
                        client.LogAnalyticsRequest(properties);
                        // The send is not awaited by the add-in; a running host would carry on.
                        Thread.Sleep(1000);
                        break;
                    case "--hubs":
                        GetBimHubsResponse hubs = client.GetHubs();
                        Console.WriteLine("GetHubs: " + hubs.ResponseCode);
                        foreach (BimHub hub in hubs.Hubs)
                        {
                            Console.WriteLine($"  {hub.Id} | {hub.Name} | {hub.ProjectId}");
                        }
                        break;
                }
            }
            Console.WriteLine("OnShutdown: " + application.OnShutdown(uiApplication));
        }
    }
}
