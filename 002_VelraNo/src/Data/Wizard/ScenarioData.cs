/*
 * Supplies the wizard's list of developer roles, each with recommended packages whose version and
 * display details come from the services stored in the database. AllRoles builds every role afresh
 * on each read, and each package entry goes through CreatePackageReq. CreatePackageReq asks
 * GetServiceDetails for a version and GetServiceCategory for a category. GetServiceDetails reads a
 * process-wide cache that EnsureServiceCache fills once from DatabaseHelper.GetAllServices, so the
 * first role read triggers the database load and later reads reuse it. GetRole and
 * GetRoleRecommendations look roles up by key, both on top of AllRoles.
 */
using System;
using System.Collections.Generic;
using System.Linq; // For OrderBy, First, Where
using VelraNo.Models; 
using VelraNo.Helpers; 
using VelraNo.Models.Wizard; 
using VelraNo.Utils; 

namespace VelraNo.Data.Wizard;

/// <summary>
/// All members are static, and the only shared state is _serviceCache. Every package lookup in
/// AllRoles depends on it, and it is filled at most once, on first use.
/// </summary>
public static class ScenarioData
{
    // Cache of service details keyed by "name-displayName"
    private static Dictionary<string, (string MajorVersion, string DisplayName)> _serviceCache = null;

    /// <summary>
    /// Builds the cache only while the field is null. Once it is set, later calls return at once,
    /// so services added to the database afterwards are not picked up by this class.
    /// </summary>
    private static void EnsureServiceCache()
    {
        if (_serviceCache == null)
        {
            try
            {
                // Keys compare case-insensitively, so a lookup for "NGINX-latest" finds an entry
                // stored as "nginx-latest". The field is assigned before the load, so if
                // GetAllServices throws, the catch block still finds a non-null field and replaces
                // it.
                _serviceCache = new Dictionary<string, (string MajorVersion, string DisplayName)>(StringComparer.OrdinalIgnoreCase);
                var allServices = DatabaseHelper.GetAllServices();
                DebugLog.Log($"EnsureServiceCache: Loaded {allServices.Length} services from DB.", "EnsureServiceCache", "ScenarioData");

                foreach (var s in allServices)
                {
                    // Two services producing the same name-and-display-name key do not throw: the
                    // indexer overwrites, so the later row in the returned array wins.
                    string cacheKey = s.ServiceName + "-" + s.DisplayName;
                    _serviceCache[cacheKey] = (s.MajorVersion, s.DisplayName);
                }
                DebugLog.Log($"EnsureServiceCache: Cache built.", "EnsureServiceCache", "ScenarioData");
            }
            catch (Exception ex)
            {
                 DebugLog.Log($"EnsureServiceCache Error: {ex.Message}", "EnsureServiceCache", "ScenarioData");
                 // On any failure the cache becomes an empty dictionary rather than null, so the
                 // load is not retried and every later lookup falls through to the not-found
                 // result in GetServiceDetails.
                 _serviceCache = new Dictionary<string, (string MajorVersion, string DisplayName)>(); // Empty cache on error
            }
        }
    }

    // Gets service details, preferring an exact name and display name match
    private static (string MajorVersion, string DisplayName) GetServiceDetails(string serviceName, string latestDisplayName)
    {
        // Callers pass the requested version text as the display name, so from CreatePackageReq
        // the exact key tried is, for example, "redis-latest".
        EnsureServiceCache();

        // Exact match on service name and display name
        string latestCacheKey = serviceName + "-" + latestDisplayName;
        if (_serviceCache.TryGetValue(latestCacheKey, out var latestDetails))
        {
            return latestDetails;
        }

        // Fall back to any cached entry of the same service
        var olderMatches = _serviceCache
            .Where(kvp => kvp.Key.StartsWith(serviceName + "-", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // The prefix includes the dash, so asking for "node" does not pick up keys that start with
        // "nodejs-".
        if (olderMatches.Count > 0)
        {
            (string MajorVersion, string DisplayName) selected;
            string selectedKey;
            // With a single candidate it is taken as is, and only the fallback log below is
            // written.
            if (olderMatches.Count == 1)
            {
                selected = olderMatches[0].Value;
                selectedKey = olderMatches[0].Key;
            }
            else
            {
                // Prefer entries not tagged 'latest', then the shortest key
                var nonLatestMatches = olderMatches.Where(kvp => !kvp.Key.Contains("latest", StringComparison.OrdinalIgnoreCase)).ToList();
                KeyValuePair<string, (string MajorVersion, string DisplayName)> preferred;
                // Among several candidates, keys containing "latest" anywhere are set aside
                // whenever any others exist, then the shortest key wins. OrderBy is stable, so
                // equal-length keys keep the dictionary's enumeration order. Example: for "php"
                // with keys "php-PHP 8" (9 chars) and "php-PHP 8.3" (11 chars), "php-PHP 8" is
                // chosen.
                if (nonLatestMatches.Count > 0)
                {
                    preferred = nonLatestMatches.OrderBy(kvp => kvp.Key.Length).First();
                }
                else
                {
                    // Reached only when every candidate key contains "latest". The shortest of
                    // those is used.
                    preferred = olderMatches.OrderBy(kvp => kvp.Key.Length).First();
                }
                selected = preferred.Value;
                selectedKey = preferred.Key;
                DebugLog.Log($"Multiple matches for '{serviceName}', preferring '{selectedKey}' (MajorVersion '{selected.MajorVersion}', DisplayName '{selected.DisplayName}')", "GetServiceDetails", "ScenarioData");
            }
            // Both the single and the multiple candidate paths end here, logging the chosen key
            // before returning its details.
            DebugLog.Log($"Fallback for '{serviceName}' resolved to MajorVersion '{selected.MajorVersion}', DisplayName '{selected.DisplayName}' (key: '{selectedKey}')", "GetServiceDetails", "ScenarioData");
            return selected;
        }

        // Absolute fallback
        DebugLog.Log($"No match found for '{serviceName}' (display name '{latestDisplayName}'). Returning basic name.", "GetServiceDetails", "ScenarioData");
        // An empty MajorVersion signals that nothing was found. From CreatePackageReq the
        // DisplayName returned here is just the requested version text, such as "latest".
        return (string.Empty, latestDisplayName); // Return original display name if no match
    }


     /// <summary>
     /// Rebuilt on every read: each access re-runs the translation lookups and one CreatePackageReq
     /// per package. Because of that, a caller can change the returned list and its roles without
     /// affecting later reads. Each of the 12 roles lists a web server (nginx or apache) first and
     /// marks only that entry as required.
     /// </summary>
     public static List<DeveloperRole> AllRoles
     {
         get
         {
             // The English text after each ?? is used only when the translation lookup returns
             // null. An empty translated string would be kept as the name or description.
             return new List<DeveloperRole>
             {
                 new DeveloperRole {
                     // Key is what GetRole and GetRoleRecommendations match with a case-sensitive
                     // ==, so callers must pass these keys exactly as written here.
                     Key = "fullstack",
                     Name = LanguageManager.GetTranslatedText("wizard_role_fullstack") ?? "Full Stack Development", 
                     IconName = "web", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_fullstack_desc") ?? "Web and application development requiring a complete stack.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("php", "latest"),
                         CreatePackageReq("node", "latest"),
                         CreatePackageReq("bun", "latest"),
                         CreatePackageReq("deno", "latest"),
                         CreatePackageReq("mysql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("memcached", "latest"),
                         CreatePackageReq("typesense", "latest"),
                         CreatePackageReq("phpmyadmin", "latest"),
                         CreatePackageReq("adminer", "latest"),
                         CreatePackageReq("sqlite", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "backend",
                     Name = LanguageManager.GetTranslatedText("wizard_role_backend") ?? "Backend Developer", 
                     IconName = "default", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_backend_desc") ?? "Builds server-side services in several languages.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("php", "latest"),
                         CreatePackageReq("node", "latest"),
                         CreatePackageReq("bun", "latest"),
                         CreatePackageReq("deno", "latest"),
                         CreatePackageReq("python", "latest"),
                         CreatePackageReq("go", "latest"),
                         CreatePackageReq("mysql", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("memcached", "latest"),
                         CreatePackageReq("typesense", "latest"),
                         CreatePackageReq("phpmyadmin", "latest"),
                         CreatePackageReq("adminer", "latest"),
                         CreatePackageReq("sqlite", "latest"),
                         CreatePackageReq("rabbitmq", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "php",
                     Name = LanguageManager.GetTranslatedText("wizard_role_php") ?? "PHP Developer", 
                     IconName = "php", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_php_desc") ?? "Primarily uses the PHP language.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("php", "latest"),
                         CreatePackageReq("node", "latest"),
                         CreatePackageReq("mysql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("memcached", "latest"),
                         CreatePackageReq("typesense", "latest"),
                         CreatePackageReq("phpmyadmin", "latest"),
                         CreatePackageReq("adminer", "latest"),
                         CreatePackageReq("sqlite", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "nodejs",
                     Name = LanguageManager.GetTranslatedText("wizard_role_node") ?? "Node.js Developer", 
                     IconName = "node", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_node_desc") ?? "Primarily uses Node.js, often for frontend or backend JavaScript.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("node", "latest"),
                         CreatePackageReq("bun", "latest"),
                         CreatePackageReq("deno", "latest"),
                         CreatePackageReq("mongodb", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("sqlite", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "python",
                     Name = LanguageManager.GetTranslatedText("wizard_role_python_dev") ?? "Python Developer",
                     IconName = "python", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_python_dev_desc") ?? "Primarily uses the Python language.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("apache", "latest", true),
                         CreatePackageReq("python", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("sqlite", "latest"),
                         CreatePackageReq("rabbitmq", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "go",
                     Name = LanguageManager.GetTranslatedText("wizard_role_go_dev") ?? "Go Developer",
                     IconName = "go", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_go_dev_desc") ?? "Specializes in Go.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("go", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("sqlite", "latest"),
                         CreatePackageReq("rabbitmq", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "java",
                     Name = LanguageManager.GetTranslatedText("wizard_role_java") ?? "Java Developer", 
                     IconName = "openjdk", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_java_desc") ?? "Primarily uses Java on the JVM.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("apache", "latest", true),
                         CreatePackageReq("openjdk", "latest"),
                         CreatePackageReq("mysql", "latest"),
                         CreatePackageReq("mariadb", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("memcached", "latest"),
                         CreatePackageReq("phpmyadmin", "latest"),
                         CreatePackageReq("adminer", "latest"),
                         CreatePackageReq("sqlite", "latest"),
                         CreatePackageReq("rabbitmq", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "ruby",
                     Name = LanguageManager.GetTranslatedText("wizard_role_ruby") ?? "Ruby Developer", 
                     IconName = "ruby", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_ruby_desc") ?? "Primarily uses the Ruby language.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("ruby", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("sqlite", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "rust",
                     Name = LanguageManager.GetTranslatedText("wizard_role_rust") ?? "Rust Developer", 
                     IconName = "rust", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_rust_desc") ?? "Primarily uses the Rust language.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("rust", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("sqlite", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "ai_dev",
                     Name = LanguageManager.GetTranslatedText("wizard_role_ai") ?? "AI Developer", 
                     IconName = "ollama", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_ai_desc") ?? "Builds applications on local AI models.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("python", "latest"),
                         CreatePackageReq("ollama", "latest"),
                         CreatePackageReq("postgresql", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("sqlite", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "polyglot",
                     Name = LanguageManager.GetTranslatedText("wizard_role_polyglot") ?? "Polyglot Developer", 
                     IconName = "multi", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_polyglot_desc") ?? "Works across several languages and platforms.",
                     RecommendedPackages = new List<PackageRequirement> {
                         CreatePackageReq("nginx", "latest", true),
                         CreatePackageReq("python", "latest"),
                         CreatePackageReq("openjdk", "latest"),
                         CreatePackageReq("php", "latest"),
                         CreatePackageReq("node", "latest"),
                         CreatePackageReq("redis", "latest"),
                         CreatePackageReq("mysql", "latest"),
                         CreatePackageReq("sqlite", "latest"),
                         CreatePackageReq("phpmyadmin", "latest"),
                         CreatePackageReq("adminer", "latest"),
                         CreatePackageReq("rabbitmq", "latest")
                     }
                 },
                 new DeveloperRole {
                     Key = "other_dev",
                     Name = LanguageManager.GetTranslatedText("wizard_role_other") ?? "Other / To Be Determined", 
                     IconName = "default", 
                     Description = LanguageManager.GetTranslatedText("wizard_role_other_desc") ?? "Set up the environment now; specific requirements can be added later.",
                     RecommendedPackages = new List<PackageRequirement> { 
                         CreatePackageReq("nginx", "latest", true),
                         } 
                 }
             };
         }
     }

     /// <summary>
     /// Returns an empty list rather than null when no role has the key. A null key also lands
     /// here, because == never matches the non-null keys.
     /// </summary>
     public static List<PackageRequirement> GetRoleRecommendations(string roleKey)
     {
         // Builds every role just to read one, so each call also repeats the cache lookups for
         // every package of every role.
         var role = AllRoles.FirstOrDefault(r => r.Key == roleKey);
         return role?.RecommendedPackages ?? new List<PackageRequirement>();
     }

    /// <summary>
    /// Gets role details by its key.
    /// </summary>
    /// <param name="roleKey">The key of the role.</param>
    /// <returns>The matching DeveloperRole, or null if not found.</returns>
    public static DeveloperRole? GetRole(string roleKey)
    {
        // Like GetRoleRecommendations, it reads a freshly built AllRoles, so the match is
        // case-sensitive and the returned role is a new object on each call.
        return AllRoles.FirstOrDefault(r => r.Key == roleKey);
    }

     /// <summary>
     /// The version argument doubles as the display-name half of the cache key. isRequired and
     /// requiresVIP are copied straight into the result.
     /// </summary>
     private static PackageRequirement CreatePackageReq(string name, string version, bool isRequired = false, bool requiresVIP = false)
     {
         var details = GetServiceDetails(name, version);
         string majorVersion = details.MajorVersion;
         string displayName = details.DisplayName;

         // A missing MajorVersion is only logged: the requirement is still returned, with an empty
         // MajorVersion and whatever display name GetServiceDetails gave back.
         if (string.IsNullOrEmpty(majorVersion)) {
             DebugLog.Log($"CreatePackageReq: Could not find MajorVersion for '{name}' (requested version '{version}'). It might not be installed.", "CreatePackageReq", "ScenarioData");
         }

         return new PackageRequirement
         {
             Name = name, 
             MajorVersion = majorVersion,
             DisplayName = displayName, 
             IsRequired = isRequired,
             RequiresVIP = requiresVIP,
             Category = GetServiceCategory(name)
         };
     }

     // Maps a service name to its category
     private static string GetServiceCategory(string service) {
         // Matching uses the lowercased name, so "Redis" and "redis" both give "database". A null
         // name would throw a NullReferenceException here.
         switch(service.ToLower()) {
             case "nginx": case "caddy": case "apache": return "web";
             // "node" and "nodejs" are both listed as languages, and so are "java" and "openjdk".
             case "go": case "erlang": case "nodejs": case "python": case "php": case "bun":
             case "node": case "java": case "ruby": case "rust": case "deno": case "openjdk": case "dotnet":
                 return "language";
             case "mysql": case "redis": case "mariadb": case "mongodb": case "couchdb":
             case "memcached": case "postgresql": case "clickhouse":
                 return "database";
             case "ollama": case "open-webui": return "ai";
             case "mailpit": return "mail";
             case "meilisearch": return "search";
             case "minio": return "storage";
             case "ngrok": case "pinggy": case "frp": case "cloudflared": return "tunnel";
             // adminer and phpmyadmin share the default label "other" with every unlisted name,
             // such as "sqlite", "typesense" or "rabbitmq" from the role lists.
             case "adminer": case "phpmyadmin":
             default: return "other";
         }
     }
}
