// Stand-ins for the hosts VelraNo talks to that can't be had here. One subcommand each:
//   api  — the account/package API (sign-in, user, subscription, licence signing, pings, version): AccountApi.cs;
//          with --packages <folder>, the package catalogue and archive downloads of that folder: PackageApi.cs
//   mongod — MongoDB's server, when this executable is named mongod: Mongod.cs
using VelraNo.Stubs;

if (Path.GetFileName(Environment.ProcessPath) == "mongod")
{
    return await Mongod.RunAsync(args);
}

if (args.Length == 0 || args[0] != "api")
{
    Console.Error.WriteLine("usage: VelraNo.Stubs api --port 5080 --app-dir <VelraNo folder> [--user Name] [--email a@b] [--version 1.0.0] [--packages <archive folder>]");
    return 2;
}

var options = AccountApi.Options.Parse(args[1..]);
var app = AccountApi.Build(options, $"http://127.0.0.1:{options.Port}");
Console.WriteLine($"account API stand-in on http://127.0.0.1:{options.Port}/api/v1 — sign-in page: http://127.0.0.1:{options.Port}/login");
await app.RunAsync();
return 0;
