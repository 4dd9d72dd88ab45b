/*
 * Decides whether a request origin may be served. IsOriginAllowed first asks AllOriginsAllowed,
 * which lets everything through when the configured list holds * or when restriction to registered
 * servers is off. Otherwise the lowercased origin goes to Contains, which tries the configured
 * list, then the registered server URLs, then the built-in list. It returns on the first hit and
 * logs the rejection when none matches.
 */
using System;
using System.Collections.Generic;

using weldaVo.Utilities;

namespace iwZipHttpServer
{
internal static class Origins
{
    /// <summary>
    /// Built once per process; it reloads itself when the server count changes.
    /// </summary>
    private static RegisteredServerURLs registeredServers = new RegisteredServerURLs();
    /// <summary>
    /// Entries with *. match subdomains only; plain entries match the host itself or any subdomain
    /// of it.
    /// </summary>
    private static readonly HashSet<string> HardcodedAllowedOrigins = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "https://docs-cloud.example",
        "https://*.docs-cloud.example",
        "https://docs-hosted.example",
        "https://*.docs-hosted.example",
        "https://docs-cloud-uk.example",
        "https://docs-cloud-au.example",
        "https://docs-cloud-asia.example"
    };

    public static bool AllOriginsAllowed()
    {
        if (ConfigParameters.AllowedOrigins != null && ConfigParameters.AllowedOrigins.Contains("*"))
        {
            return true;
        }

        if (!ConfigParameters.RestrictOriginsToRegisteredServers)
        {
            return true;
        }

        return false;
    }

    public static bool IsOriginAllowed(string origin)
    {
        // Lowercasing matches the form stored by RegisteredServerURLs; a null or empty origin is
        // rejected unless all origins are allowed.
        return AllOriginsAllowed() || (!string.IsNullOrEmpty(origin) && Contains(origin.ToLowerInvariant()));
    }

    private static bool Contains(string origin)
    {
        if (ConfigParameters.AllowedOrigins != null && 
            (ConfigParameters.AllowedOrigins.Contains(origin, StringComparer.CurrentCultureIgnoreCase) ||
            ConfigParameters.AllowedOrigins.Contains(origin + @"/", StringComparer.CurrentCultureIgnoreCase)))
        {
            return true;
        }

        if (ConfigParameters.RestrictOriginsToRegisteredServers)
        {
            if (registeredServers != null && registeredServers.Contains(origin))
            {
                return true;
            }
        }

        // Validate Origin URI
        if (!Uri.TryCreate(origin, UriKind.Absolute, out var originUri))
        {
            Log.Warn("Invalid origin format: " + origin + ", will return false");
            return false;
        }

        foreach (string allowedEntry in HardcodedAllowedOrigins)
        {
            // Check for wildcard origins
            if (allowedEntry.Contains(@"*."))
            {
                string[] parts = allowedEntry.Split(new[] { @"://" }, StringSplitOptions.None);
                if (parts.Length != 2) continue;

                string scheme = parts[0];
                string hostPattern = parts[1];

                if (!string.Equals(originUri.Scheme, scheme, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (!hostPattern.StartsWith(@"*."))
                {
                    continue;
                }

                string requiredDomain = hostPattern.Substring(2);
                
                // Check if origin's host ends with the required domain and is a subdomain
                if (originUri.Host.EndsWith("." + requiredDomain, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Debug("Origin " + origin + " is allowed by wildcard hardcoded origin: " + allowedEntry);
                    return true;
                }

                continue;
            }

            // Check non-wildcard hardcoded origins
            if (Uri.TryCreate(allowedEntry, UriKind.Absolute, out var allowedUri) && string.Equals(originUri.Scheme, allowedUri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                string originHost = originUri.Host;
                string allowedHost = allowedUri.Host;
                
                if (originHost.Equals(allowedHost, StringComparison.OrdinalIgnoreCase) ||
                    originHost.EndsWith("." + allowedHost, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Debug("Origin " + origin + " is allowed by hardcoded origin: " + allowedEntry);
                    return true;
                }
            }
        }
        
        Log.Warn("Origin is not allowed: " + origin);
        // ThreadSafeListString is not enumerable, so string.Join formats it through its ToString,
        // which already joins the entries with commas.
        if (ConfigParameters.AllowedOrigins != null && ConfigParameters.AllowedOrigins.Count > 0) Log.Debug("Currently allowed origins: " + string.Join(", ", ConfigParameters.AllowedOrigins));
        Log.Debug("Currently hardcoded allowed origins: " + string.Join(", ", HardcodedAllowedOrigins));
        return false;
    }
}
}
