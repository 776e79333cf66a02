/*
 * Joins the message of an exception and of each nested inner exception, outermost first, one per
 * line, into a single string for logging.
 */
using System;
using System.Text;

namespace SkyscraperClientHost
{
    class ExceptionMessageUtility
    {
        public static string FullMessage(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb = fullMessage(sb, ex);
            return (sb.ToString());
        }

        static StringBuilder fullMessage(StringBuilder sb, Exception ex)
        {
            if (ex == null)
            {
                return sb;
            }
            sb.AppendLine(ex.Message);
            return fullMessage(sb, ex.InnerException);
        }
    }
}
