// Stand-in for the CAD host's API: the add-in interfaces and attributes, the journal, the
// collaboration module that holds the registered client, and a plain sign-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        readonly TextWriter m_journal;

        public ControlledApplication(TextWriter journal)
        {
            m_journal = journal;
        }

        public void WriteJournalComment(string comment, bool timeStamp)
        {
            lock (m_journal)
            {
                m_journal.WriteLine("journal: " + (timeStamp ? DateTime.Now.ToString("HH:mm:ss ") : "") + comment);
            }
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum RegenerationOption { Manual }

    public enum TransactionMode { Manual }

    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
        }
    }

    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementSet
    {
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed, Succeeded, Cancelled }

    public class UIControlledApplication
    {
        public UIControlledApplication(ControlledApplication application)
        {
            ControlledApplication = application;
        }

        public ControlledApplication ControlledApplication { get; }
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Writes the text to the console and returns nothing, unlike Revit, which shows a modal
        /// dialog and returns the button the user chose.
        /// </summary>
        public static void Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
        }
    }
}

namespace Autodesk.Revit.DB.Collaborate
{
    /// <summary>
    /// A plain sign-in: the host program sets whether a user is signed in.
    /// </summary>
    public static class ManageSSO
    {
        public static bool SignedIn { get; set; }

        public static bool isLoginValid()
        {
            return SignedIn;
        }

        /// <summary>
        /// An authorization value made from the method code and the URL.
        /// </summary>
        public static string getSignedUrl(string url, int method)
        {
            return "SSO " + Convert.ToBase64String(Encoding.UTF8.GetBytes(method + " " + url));
        }
    }
}

namespace Autodesk.Revit.C4R
{
    public interface ISkyscraperClient
    {
        bool IsEnabled(string featureName, string namespaceName, string userId, bool defaultValue);
        void LogAnalyticsRequest(IDictionary<string, string> analyticsProperties);
        GetBimHubsResponse GetHubs();
    }

    /// <summary>
    /// The collaboration module: it holds the one registered client.
    /// </summary>
    public static class Skyscraper
    {
        public static ISkyscraperClient Client { get; private set; }

        public static void RegisterClient(ISkyscraperClient client)
        {
            Client = client;
        }

        public static void UnregisterClient()
        {
            Client = null;
        }
    }

    public enum BimResponseCode { Success }

    public class BimHub
    {
        public BimHub(string projectId, string name, string id)
        {
            ProjectId = projectId;
            Name = name;
            Id = id;
        }

        public string ProjectId { get; }
        public string Name { get; }
        public string Id { get; }
    }

    public class GetBimHubsResponse
    {
        public GetBimHubsResponse(BimResponseCode responseCode, IList<BimHub> hubs)
        {
            ResponseCode = responseCode;
            Hubs = hubs;
        }

        public BimResponseCode ResponseCode { get; }
        public IList<BimHub> Hubs { get; }
    }
}
