// Stand-in for the local Ollama server's OpenAI-compatible API (http://127.0.0.1:11434/v1), which the AI gateway's
// Ollama channels call: /v1/models lists the installed model versions of the models folder (as /api/tags does), and
// /v1/chat/completions answers for an installed model. No model runs here: the reply repeats the last message, and the
// usage counts the words of the prompt and of the reply.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace VelraNo.Stubs;

public static partial class Ollama
{
    private static List<string> InstalledNames(string models) =>
        Installed(models).Select(m => JsonSerializer.SerializeToNode(m)!["name"]!.GetValue<string>()).ToList();

    private static void MapOpenAi(WebApplication app, Options options)
    {
        app.MapGet("/v1/models", () => Results.Json(new
        {
            @object = "list",
            data = InstalledNames(options.Models).Select(id => new { id, @object = "model", owned_by = "library" }),
        }));
        app.MapPost("/v1/chat/completions", async (HttpRequest r) =>
        {
            var body = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync())!;
            string model = (string?)body["model"] ?? "";
            if (!InstalledNames(options.Models).Contains(model))
            {
                return Results.Json(new { error = new { message = $"model \"{model}\" not found, try pulling it first", type = "api_error" } }, statusCode: 404);
            }

            var messages = body["messages"]?.AsArray() ?? new JsonArray();
            string prompt = string.Join(" ", messages.Select(m => (string?)m?["content"] ?? ""));
            string reply = (string?)messages.LastOrDefault()?["content"] ?? "";
            int Words(string s) => s.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
            return Results.Json(new
            {
                id = "chatcmpl-" + Guid.NewGuid().ToString("N")[..12],
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model,
                choices = new[] { new { index = 0, message = new { role = "assistant", content = reply }, finish_reason = "stop" } },
                usage = new { prompt_tokens = Words(prompt), completion_tokens = Words(reply), total_tokens = Words(prompt) + Words(reply) },
            });
        });
    }
}
