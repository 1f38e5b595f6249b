using System;

namespace VelraNo.Services
{
    /// <summary>
    /// The registry of gateway paths that only an authenticated VIP session may reach.
    ///
    /// <para>Patterns are method + path-segment shapes; the method is compared upper-case, and a
    /// <c>*</c> segment stands for any single segment. The query string is ignored.</para>
    /// </summary>
    public static class AiGatewayVipOnlyEndpoints
    {
        /// <summary>
        /// Order does not matter: any matching entry means VIP. Methods must be written upper-case
        /// to match.
        /// </summary>
        private static readonly (string Method, string[] Pattern)[] paths = new[]
        {
            (("GET"),    new[] { "api", "profile"                          }),
            (("POST"),   new[] { "api", "profile", "*"                     }),
            (("GET"),    new[] { "api", "license"                          }),
            (("POST"),   new[] { "api", "license", "*"                     }),
            (("POST"),   new[] { "api", "workers", "call"                  }),
            (("PUT"),    new[] { "api", "workers", "*"                     }),
            (("GET"),    new[] { "api", "workers", "user-wallet", "summary"      }),
            (("GET"),    new[] { "api", "workers", "user-wallet", "transactions" }),
            (("GET"),    new[] { "api", "workers", "*", "daily-usage"      }),
            (("GET"),    new[] { "api", "workers", "*", "version"          }),
        };

        /// <summary>Whether the request line names a VIP-only gateway endpoint.</summary>
        public static bool RequiresVip(System.Net.Http.HttpMethod method, string path)
        {
            var verb = method.Method.ToUpperInvariant();
            // Empty segments are dropped, so "/api//profile/" matches the same as "api/profile".
            var segments = path.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries);

            foreach (var (pattern_method, pattern) in paths)
            {
                // The segment count must be equal: "*" stands for exactly one segment, so
                // "api/profile/a/b" does not match.
                if (pattern_method != verb || pattern.Length != segments.Length) continue;

                var matched = true;
                for (var i = 0; i < pattern.Length; i++)
                {
                    // Segments compare with ordinal, case-sensitive string equality.
                    if (pattern[i] == "*" || pattern[i] == segments[i]) continue;
                    matched = false;
                    break;
                }
                if (matched) return true;
            }

            return false;
        }

        /// <summary>The number of registered VIP-only patterns.</summary>
        internal static int Count => paths.Length;
    }
}
