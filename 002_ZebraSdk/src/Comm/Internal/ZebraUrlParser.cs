using System;
using System.Collections.Generic;

namespace Zebra.Sdk.Comm.Internal
{
    /// <summary>
    /// Reads the variables of a printer URL's query ("...?mB=...&amp;mW=...").
    /// </summary>
    internal class ZebraUrlParser
    {
        /// <summary>
        /// The query variables of <paramref name="url"/> by name, values URL-decoded; a variable
        /// without '=' has an empty value, a later variable of the same name replaces an earlier one.
        /// </summary>
        public Dictionary<String, String> GetVariables(String url)
        {
            Dictionary<String, String> variables = new Dictionary<String, String>();
            int queryStart = url.IndexOf('?');
            if (queryStart < 0)
            {
                return variables;
            }

            String query = url.Substring(queryStart + 1);
            int fragmentStart = query.IndexOf('#');
            if (fragmentStart >= 0)
            {
                query = query.Substring(0, fragmentStart);
            }

            foreach (String pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                String name = equals < 0 ? pair : pair.Substring(0, equals);
                String value = equals < 0 ? "" : pair.Substring(equals + 1);
                variables[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value.Replace('+', ' '));
            }
            return variables;
        }
    }
}
