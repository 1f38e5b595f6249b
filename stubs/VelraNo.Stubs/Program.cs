// Stand-ins for the hosts VelraNo talks to that can't be had here. One subcommand each:
//   api  — the account/package API (sign-in, user, subscription, licence signing, pings, version): AccountApi.cs;
//          with --packages <folder>, the package catalogue and archive downloads of that folder: PackageApi.cs
//   mongod — MongoDB's server, when this executable is named mongod: Mongod.cs
//   ollama — the local Ollama server's model list and the Ollama model registry, from folders: Ollama.cs
//   gateway — the AI gateway (admin API and /v1 proxy), also when named velrano-ai-gateway: Gateway*.cs
using VelraNo.Stubs;

if (Path.GetFileName(Environment.ProcessPath) == "mongod")
{
    return await Mongod.RunAsync(args);
}

if (args.Length > 0 && args[0] == "ollama")
{
    var ollama = Ollama.Options.Parse(args[1..]);
    Console.WriteLine($"Ollama stand-in on http://127.0.0.1:{ollama.Port} (registry: http://127.0.0.1:{ollama.Port}/v2/library)");
    await Ollama.Build(ollama, $"http://127.0.0.1:{ollama.Port}").RunAsync();
    return 0;
}

if (Path.GetFileName(Environment.ProcessPath) == "velrano-ai-gateway" || args.FirstOrDefault() == "gateway")
{
    return await Gateway.RunAsync(args);
}

if (args.Length == 0 || args[0] != "api")
{
    Console.Error.WriteLine("usage: VelraNo.Stubs api --port 5080 --app-dir <VelraNo folder> [--user Name] [--email a@b] [--version 1.0.0] [--packages <archive folder>]\n" +
        "       VelraNo.Stubs ollama --port 11434 --registry <model files folder> --models <VelraNo's Ollama models folder>");
    return 2;
}

var options = AccountApi.Options.Parse(args[1..]);
var app = AccountApi.Build(options, $"http://127.0.0.1:{options.Port}");
Console.WriteLine($"account API stand-in on http://127.0.0.1:{options.Port}/api/v1 — sign-in page: http://127.0.0.1:{options.Port}/login");
await app.RunAsync();
return 0;
