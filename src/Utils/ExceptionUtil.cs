/*
 * Flattens an exception chain into its messages, outermost first, and then adds the outer
 * exception's stack trace.
 */
using System;
using System.Collections.Generic;

namespace FenreNia.Utils
{
    static class ExceptionUtil
    {
        static void AddMessagesFromExceptionRecursively(List<string> list, Exception e)
        {
            if (e == null)
                return;

            list.Add(e.Message);

            if (e.InnerException != null)
                AddMessagesFromExceptionRecursively(list, e.InnerException);
        }

        public static List<string> GetStatusDetails(this Exception e)
        {
            var list = new List<string>();
            AddMessagesFromExceptionRecursively(list, e);
            // Only the outermost exception's trace is added; it is null for an exception that was
            // never thrown.
            list.Add(e.StackTrace);
            return list;
        }
    }
}
