/*
 * Writes "title: message" lines into the Revit journal through a static application handle, and
 * drops messages silently until startup has stored that handle.
 */
using Autodesk.Revit.ApplicationServices;

namespace SkyscraperClientHost
{
    class SimpleLog
    {
        public static ControlledApplication sm_Application = null;
        public static void Message(string title, string message, bool showDialog = false)
        {
            string concatMessage = title + ": " + message;
            if (sm_Application != null)
            {
                sm_Application.WriteJournalComment(concatMessage, true);
            }
        }
    }
}
