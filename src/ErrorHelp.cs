/*
 * Turns an exception and its chain of inner exceptions into one multi-line string. Each level
 * gives its type name and message, outermost first, followed by the stack trace of the outermost
 * exception only. A null exception gives an empty string.
 */
using System;
using System.Text;

namespace MiniMap
{
    public static class ErrorHelp
    {
        public static string ToStringFull(this Exception ex)
        {
            if (ex != null)
            {
                return GetString(ex);
            }
            else
            {
                return "";
            }
        }

        private static string GetString(Exception ex)
        {
            var 文本 = new StringBuilder();
            GetStringRecursive(ex, 文本);

            文本.AppendLine();
            文本.AppendLine("Stack trace:");
            文本.AppendLine(ex.StackTrace);

            return 文本.ToString();
        }

        /// <summary>
        /// Calls itself once per inner exception and puts a blank line between levels.
        /// </summary>
        private static void GetStringRecursive(Exception ex, StringBuilder sb)
        {
            sb.AppendLine(ex.GetType().Name + ":");
            sb.AppendLine(ex.Message);

            if (ex.InnerException != null)
            {
                sb.AppendLine();
                GetStringRecursive(ex.InnerException, sb);
            }
        }
    }

}
