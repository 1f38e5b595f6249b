// Stand-in for MongoDB's server binary `mongod` (Debian serves none), as VelraNo's service list runs it:
//   mongod --config <mongodb.conf>          reads net.port, net.bindIp and storage.dbPath of the YAML file that
//                                           VelraNo wrote, records its pid in <dbPath>/mongod.lock and accepts TCP
//                                           connections there until it is stopped (it speaks no MongoDB protocol);
//   mongod --shutdown --dbpath <folder>     stops the server whose mongod.lock is in that folder.
// Started when this program's executable is named `mongod` (a copy of its apphost inside a package archive, see the README).
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace VelraNo.Stubs;

public static class Mongod
{
    public static async Task<int> RunAsync(string[] args)
    {
        string? Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

        if (args.Contains("--shutdown"))
        {
            string lockFile = Path.Combine(Arg("--dbpath") ?? ".", "mongod.lock");
            if (!File.Exists(lockFile) || !int.TryParse(File.ReadAllText(lockFile).Trim(), out int pid))
            {
                Console.Error.WriteLine($"no mongod.lock in {Arg("--dbpath")}");
                return 1;
            }
            using var server = Process.GetProcessById(pid);
            server.Kill();
            server.WaitForExit();
            File.Delete(lockFile);
            return 0;
        }

        string config = Arg("--config") ?? throw new ArgumentException("mongod: --config <file> is required");
        string Value(string key) => File.ReadLines(config).Select(l => l.Trim())
            .Where(l => l.StartsWith(key + ":")).Select(l => l[(key.Length + 1)..].Trim().Trim('\'', '"')).FirstOrDefault() ?? "";
        int port = int.TryParse(Value("port"), out int p) ? p : 27017;
        string bindIp = Value("bindIp") is { Length: > 0 } ip ? ip : "127.0.0.1";
        string dbPath = Value("dbPath");

        Directory.CreateDirectory(dbPath);
        File.WriteAllText(Path.Combine(dbPath, "mongod.lock"), Environment.ProcessId.ToString());
        var listener = new TcpListener(IPAddress.Parse(bindIp), port);
        listener.Start();
        Console.WriteLine($"mongod stand-in: listening on {bindIp}:{port}, dbPath {dbPath}");
        while (true)
        {
            using var client = await listener.AcceptTcpClientAsync();
        }
    }
}
