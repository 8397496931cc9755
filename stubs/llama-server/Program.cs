/*
 * Stand-in for llama.cpp's llama-server, which (with its model) cannot be had here. It takes the
 * same arguments (-m/--model, --host (default 127.0.0.1), --port; -c and the rest are ignored),
 * refuses a model file that does not begin with the GGUF magic, as the real server fails to load
 * one, and answers on http://<host>:<port>/ the two endpoints that FortuneKit.LocalAi.LlamaServerHost calls:
 *   GET  /health               -> {"status":"ok"}
 *   POST /v1/chat/completions  -> an OpenAI-style reply whose content is the last user message.
 * It generates nothing. It ends when its standard input closes (its parent ended) or it is killed.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string? model = null;
var host = "127.0.0.1";
var port = 8080;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "-m" or "--model" when i + 1 < args.Length:
            model = args[++i];
            break;
        case "--host" when i + 1 < args.Length:
            host = args[++i];
            break;
        case "--port" when i + 1 < args.Length:
            port = int.Parse(args[++i]);
            break;
    }
}

if (model is null || !File.Exists(model) || !HasGgufMagic(model))
{
    Console.Error.WriteLine($"error: failed to load model '{model}'");
    return 1;
}

using var listener = new HttpListener();
listener.Prefixes.Add($"http://{host}:{port}/");
listener.Start();
Console.Error.WriteLine($"server is listening on http://{host}:{port}");

new Thread(() =>
{
    try
    {
        while (Console.In.Read() >= 0) { }
    }
    catch (IOException) { }
    Environment.Exit(0);
}) { IsBackground = true }.Start();

while (true)
{
    var context = listener.GetContext();
    try
    {
        Answer(context);
    }
    catch (Exception ex) when (ex is JsonException or InvalidOperationException or KeyNotFoundException)
    {
        Reply(context.Response, 400, new JsonObject { ["error"] = new JsonObject { ["code"] = 400, ["message"] = ex.Message } });
    }
}

static void Answer(HttpListenerContext context)
{
    var request = context.Request;
    switch (request.HttpMethod, request.Url!.AbsolutePath)
    {
        case ("GET", "/health"):
            Reply(context.Response, 200, new JsonObject { ["status"] = "ok" });
            break;
        case ("POST", "/v1/chat/completions"):
            var body = JsonNode.Parse(request.InputStream)!;
            var lastUser = body["messages"]!.AsArray()
                .LastOrDefault(m => (string?)m!["role"] == "user")?["content"]?.GetValue<string>() ?? "";
            Reply(context.Response, 200, new JsonObject
            {
                ["object"] = "chat.completion",
                ["model"] = "stand-in",
                ["choices"] = new JsonArray(new JsonObject
                {
                    ["index"] = 0,
                    ["finish_reason"] = "stop",
                    ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = lastUser },
                }),
            });
            break;
        default:
            Reply(context.Response, 404, new JsonObject { ["error"] = new JsonObject { ["code"] = 404, ["message"] = "File Not Found" } });
            break;
    }
}

static void Reply(HttpListenerResponse response, int status, JsonNode json)
{
    var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
    response.StatusCode = status;
    response.ContentType = "application/json; charset=utf-8";
    response.ContentLength64 = bytes.Length;
    response.OutputStream.Write(bytes);
    response.Close();
}

static bool HasGgufMagic(string path)
{
    using var file = File.OpenRead(path);
    var magic = new byte[4];
    return file.Read(magic, 0, 4) == 4 && magic.AsSpan().SequenceEqual("GGUF"u8);
}
