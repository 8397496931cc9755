/*
 * Stand-in for llama.cpp's llama-server, which (with its model) cannot be had here. It takes the
 * same arguments (-m/--model, --host (default 127.0.0.1), --port; -c and the rest are ignored),
 * refuses a model file that does not begin with the GGUF magic, as the real server fails to load
 * one, and answers on http://<host>:<port>/ the two endpoints that FortuneKit.LocalAi.LlamaServerHost calls:
 *   GET  /health               -> {"status":"ok"}
 *   POST /v1/chat/completions  -> an OpenAI-style reply whose content is the last user message.
 * It generates nothing. Its HTTP is minimal: one request per connection, bodies by Content-Length.
 * It ends when its standard input closes (its parent ended) or it is killed.
 */
using System.Net;
using System.Net.Sockets;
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

var listener = new TcpListener(IPAddress.TryParse(host, out var address) ? address : IPAddress.Loopback, port);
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
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => ServeAsync(client));
}

static async Task ServeAsync(TcpClient client)
{
    using (client)
    {
        try
        {
            var stream = client.GetStream();
            var head = new List<byte>();
            while (head.Count < 4 || !head[^4..].SequenceEqual("\r\n\r\n"u8.ToArray()))
            {
                var b = stream.ReadByte();
                if (b < 0) return;
                head.Add((byte)b);
            }

            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
            var requestLine = lines[0].Split(' ');
            var length = lines.Skip(1)
                .Select(line => line.Split(':', 2))
                .Where(pair => pair.Length == 2 && pair[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                .Select(pair => int.Parse(pair[1].Trim()))
                .FirstOrDefault();
            var body = new byte[length];
            await stream.ReadExactlyAsync(body);

            var (status, json) = Answer(requestLine[0], requestLine[1].Split('?')[0], body);
            var bytes = Encoding.UTF8.GetBytes(json.ToJsonString());
            var reason = status switch { 200 => "OK", 404 => "Not Found", _ => "Bad Request" };
            var header = $"HTTP/1.1 {status} {reason}\r\nContent-Type: application/json; charset=utf-8\r\n" +
                         $"Content-Length: {bytes.Length}\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(header));
            await stream.WriteAsync(bytes);
        }
        catch (IOException)
        {
            // The client went away.
        }
    }
}

static (int Status, JsonNode Json) Answer(string method, string path, byte[] body)
{
    switch (method, path)
    {
        case ("GET", "/health"):
            return (200, new JsonObject { ["status"] = "ok" });
        case ("POST", "/v1/chat/completions"):
            string lastUser;
            try
            {
                var messages = JsonNode.Parse(body)?["messages"] as JsonArray ?? throw new JsonException("'messages' is required");
                lastUser = messages.LastOrDefault(m => m?["role"]?.GetValue<string>() == "user")?["content"]?.GetValue<string>() ?? "";
            }
            catch (Exception ex) when (ex is JsonException or InvalidOperationException)
            {
                return (400, Error(400, ex.Message));
            }
            return (200, new JsonObject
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
        default:
            return (404, Error(404, "File Not Found"));
    }
}

static JsonObject Error(int code, string message) =>
    new() { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };

static bool HasGgufMagic(string path)
{
    using var file = File.OpenRead(path);
    var magic = new byte[4];
    return file.Read(magic, 0, 4) == 4 && magic.AsSpan().SequenceEqual("GGUF"u8);
}
