/*
 * Revit add-in entry point. At startup it creates the feature-flag client host and registers it
 * with the C4R Skyscraper hook if initialization succeeds, and at shutdown it unregisters it. Its
 * constructor hooks the domain's assembly resolution, so the runtime can load the listed libraries
 * from this add-in's own folder when it cannot find them elsewhere.
 */
using Autodesk.Bcg;
using Autodesk.Bcg.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Collaborate;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using C4R = Autodesk.Revit.C4R;
using Autodesk.Revit.C4R;
using SkyscraperClientHost.Util;
using System.Diagnostics;

namespace SkyscraperClientHost
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SkyscraperClientHostApplication : IExternalApplication
    {
        #region private/protected data
        private AppDomain m_currentDomain;
        /// <summary>
        /// Simple assembly names that the resolve handler loads from the add-in folder.
        /// </summary>
        string[] m_needsLocalLoad = { "Autodesk.Bcg", "System.Web.Http" };
        bool m_isDebug = false;
        SkyscraperClientHost m_skyscraperProxy;
        #endregion

        public SkyscraperClientHostApplication()
        {
            m_currentDomain = AppDomain.CurrentDomain;
            // Attached in the constructor, so the handler is in place before OnStartup runs.
            m_currentDomain.AssemblyResolve += new ResolveEventHandler(m_currentDomain_AssemblyResolve);
        }

        private Assembly m_currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return (LoadLocalLibraries(args));
        }

        /// <summary>
        /// Returns the first listed library that matches the request, or null, which leaves any
        /// other assembly to other handlers or to fail.
        /// </summary>
        private Assembly LoadLocalLibraries(ResolveEventArgs assemblyResolveEventArgs)
        {
            foreach (string dllName in m_needsLocalLoad)
            {
                if (IsLibraryLoadRequested(assemblyResolveEventArgs, dllName))
                {
                    return LocalLoad(dllName);
                }
            }

            return null;
        }

        /// <summary>
        /// Ignores case and accepts either the bare name or a full display name that starts with it
        /// and a comma. "System.Web.Http, Version=..." matches "System.Web.Http", while
        /// "System.Web.Http.WebHost" does not, because a dot follows the name.
        /// </summary>
        private bool IsLibraryLoadRequested(ResolveEventArgs
            assemblyResolveEventArgs, string dllName)
        {
            if (assemblyResolveEventArgs != null &&
                !String.IsNullOrEmpty(assemblyResolveEventArgs.Name))
            {
                if (string.Equals(assemblyResolveEventArgs.Name, dllName,
                    StringComparison.InvariantCultureIgnoreCase) ||
                    assemblyResolveEventArgs.Name.StartsWith(
                    $"{dllName},", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private Assembly LocalLoad(string dllName)
        {
            // Builds "folder\name.dll", where the folder is the one holding this assembly.
            string localDllLocation = string.Format("{0}\\{1}.dll",
                System.IO.Path.GetDirectoryName(
                    typeof(SkyscraperClientHostApplication).Assembly.Location), dllName);
            try
            {
                Assembly assembly = Assembly.LoadFrom(localDllLocation);
                SimpleLog.Message($"Loading {dllName}", $"{assembly.FullName}");
                return assembly;
            }
            catch (Exception e)
            {
                // On failure it logs all inner messages and returns null, so resolution of that
                // assembly still fails.
                SimpleLog.Message($"Error loading {dllName}", ExceptionMessageUtility.FullMessage(e));
                return null;
            }
        }

        public Result OnStartup(UIControlledApplication a)
        {
            // The journal handle is set first, so every later message reaches the journal,
            // including one about a failed initialization.
            SimpleLog.sm_Application = a.ControlledApplication;
            m_skyscraperProxy = new SkyscraperClientHost();
            try
            {
                bool initialized = m_skyscraperProxy.Initialize();
                SimpleLog.Message("SkyscraperClientHost", "Initialize Success: " + initialized);
                if (!initialized)
                {
                    return Result.Failed;
                }
                // Reached only when Initialize returned true; a false result fails startup and
                // nothing is registered.
                C4R.Skyscraper.RegisterClient(m_skyscraperProxy);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                string reason = ExceptionRenderer.DescribeException(e);
                SimpleLog.Message("SkyscraperClientHostApplication OnStartup error", "test test test" + reason + e.StackTrace, m_isDebug);
                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            try
            {
                C4R.Skyscraper.UnregisterClient();
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                SimpleLog.Message("SkyscraperClientHostApplication OnShutdown error", ExceptionMessageUtility.FullMessage(e),m_isDebug);
                return Result.Failed;
            }
        }
    }
}
