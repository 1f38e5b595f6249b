// Stand-in for the account/package API (VELRANO_API_URL, by default https://www.devstack.example/api/v1) and its
// browser sign-in page (VELRANO_WEB_URL/login). The real one is a sign-in and licence service: not rebuilt.
// It signs in the one user named on its command line, always as an unpaid (free) user, refuses every licence,
// logs telemetry pings and answers the version check with the version given on its command line.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using VelraNo.ApiClient;
using VelraNo.Helpers;

namespace VelraNo.Stubs;

public static class AccountApi
{
    public sealed record Options(int Port, string AppDir, string User, string Email, string Version, string? Packages = null)
    {
        public static Options Parse(string[] args)
        {
            string Arg(string name, string fallback)
            {
                int i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            return new Options(int.Parse(Arg("--port", "5080")), Arg("--app-dir", AppContext.BaseDirectory),
                Arg("--user", "Ada Lovelace"), Arg("--email", "ada@example.test"), Arg("--version", "1.0.0"),
                Arg("--packages", null!));
        }
    }

    public static WebApplication Build(Options options, string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var codes = new ConcurrentDictionary<string, byte>();
        var sessions = new ConcurrentDictionary<string, byte>();

        // The browser's part: after signing in, the website sends the browser to the app's velrano:// link.
        app.MapGet("/login", () =>
        {
            string code = NewId();
            codes[code] = 0;
            string payload = JsonSerializer.Serialize(new { code, expires_in = 600 });
            return Results.Text("velrano://login?state=exchange_token&token=" + EncryptForClient(options.AppDir, payload) + "\n");
        });

        // payload = userId|code|uid|md5(code + userId + uid + salt), as LoginController.ExchangeToken sends it
        app.MapGet("/api/v1/auth/exchange-token", (string payload) =>
        {
            string[] parts = payload.Split('|');
            if (parts.Length != 4 || Md5(parts[1] + parts[0] + parts[2] + "<exchange-token-salt>") != parts[3]
                || !codes.TryRemove(parts[1], out _))
            {
                return Results.Json(new { code = 400, message = "fail" });
            }

            string token = NewId();
            sessions[token] = 0;
            Console.WriteLine($"signed in {options.User} (uid {parts[2]})");
            return Results.Json(new { code = 200, message = "success", data = new { token } });
        });

        app.MapGet("/api/v1/user/info", (HttpRequest request) => !IsSignedIn(request, sessions)
            ? Unauthenticated()
            : Results.Json(new
            {
                code = 200,
                message = "success",
                data = new { name = options.User, email = options.Email, avatar = (string?)null, created_at = DateTime.UtcNow.AddYears(-1), last_login_at = DateTime.UtcNow },
            }));

        app.MapGet("/api/v1/user/subscription", (HttpRequest request) => !IsSignedIn(request, sessions)
            ? Unauthenticated()
            : Results.Json(new
            {
                code = 200,
                message = "success",
                data = new { plan = "free", plan_status = "active", is_trial = false, recurring = false, billing_cycle = "", quantity = 0 },
            }));

        // licence signing: refused, always
        IResult Refuse() => Results.Json(new { code = 402, message = "no licence: the account is on the free plan" }, statusCode: 402);
        app.MapPost("/api/v1/subscription/license/sign", Refuse);
        app.MapPost("/api/v1/subscription/license/v4/sign", Refuse);

        app.MapGet("/api/v1/ping", (string? action) =>
        {
            Console.WriteLine("ping: " + action);
            return Results.Json(new { code = 200, message = "pong" });
        });

        app.MapGet("/api/v1/version", () => Results.Json(new { code = 200, message = "success", data = new { version = options.Version } }));

        // the package catalogue and the archives: PackageApi.cs
        if (options.Packages != null)
        {
            PackageApi.Map(app, options.Packages);
        }

        app.Logger.LogInformation("user {User}, app folder {AppDir}", options.User, options.AppDir);
        return app;
    }

    private static bool IsSignedIn(HttpRequest request, ConcurrentDictionary<string, byte> sessions)
    {
        string auth = request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ", StringComparison.Ordinal) && sessions.ContainsKey(auth["Bearer ".Length..]);
    }

    private static IResult Unauthenticated() => Results.Json(new { code = 401, message = "unauthenticated" }, statusCode: 401);

    private static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    private static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

    /// <summary>
    /// Encrypts <paramref name="text"/> for the app: RSA-OAEP blocks with the client public key, URL-safe base64, joined by '.'.
    /// The public key is read from the app's key files as its KeyManager reads it.
    /// </summary>
    private static string EncryptForClient(string appDir, string text)
    {
        var root = XDocument.Load(Path.Combine(appDir, "velrano.conf")).Root!;
        string tail = File.ReadAllText(Path.Combine(appDir, "velrano.dat")).Split('?')[1];
        byte[] key = SecureEncryptor.DeriveKeyFromSeed(DataProcess.GetBuildTimeSeedForSecureEncryptor());
        using var rsa = RSA.Create();
        rsa.ImportFromPem(SecureEncryptor.Decrypt(root.Element("c1")!.Value + tail, key));

        byte[] plain = Encoding.UTF8.GetBytes(text);
        int blockSize = rsa.KeySize / 8 - 42; // OAEP with SHA-1
        return string.Join('.', plain.Chunk(blockSize).Select(block =>
            Convert.ToBase64String(rsa.Encrypt(block, RSAEncryptionPadding.OaepSHA1)).TrimEnd('=').Replace('+', '-').Replace('/', '_')));
    }
}
