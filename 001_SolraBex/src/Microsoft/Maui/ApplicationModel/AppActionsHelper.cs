/*
 * Recovers an app-action id: only strings that start with the prefix qualify, and the rest is
 * Base64-decoded and read as Encoding.Default text. Any other input gives null.
 */
#nullable enable
using System;
using System.Text;

namespace Microsoft.Maui.ApplicationModel
{
    static class AppActionsHelper
    {
        const string AppActionPrefix = "XE_APP_ACTIONS-";

        public static string? GetAppActionId(string? arguments)
        {
            if (arguments?.StartsWith(AppActionPrefix) == true)
            {
                var encoded = arguments.Substring(AppActionPrefix.Length);
                return Encoding.Default.GetString(Convert.FromBase64String(encoded));
            }
            return null;
        }
    }
}
