using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace FortuneKit.LocalAi;

/// <summary>チャット補完に渡す1件のメッセージ（Role は "system" / "user" / "assistant"）。</summary>
public sealed record LlamaChatMessage(string Role, string Content);

/// <summary>
/// llama.cpp の llama-server をモデルファイルつきで子プロセスとして起動し、127.0.0.1 の空きポートで
/// HTTP（/health, /v1/chat/completions）で話す。最初の利用時に起動し、Dispose で止める。
/// AIが無効に設定されているとき、モデルファイルが無いとき、llama-server が見つからないときは使えない。
/// </summary>
public sealed class LlamaServerHost : IDisposable
{
    /// <summary>モデルの読み込みを待つ上限。</summary>
    public static readonly TimeSpan StartupTimeout = TimeSpan.FromMinutes(2);

    /// <summary>1回の生成を待つ上限。</summary>
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromMinutes(5);

    private const int ContextSize = 8192;

    private readonly LocalAiOptions _options;
    private readonly SemaphoreSlim _startLock = new(1, 1);
    private Process? _process;
    private HttpClient? _http;
    private volatile string? _lastServerError;
    private bool _disposed;

    public LlamaServerHost(LocalAiOptions options) => _options = options;

    /// <summary>見つかったモデルファイル。無ければ null。</summary>
    public string? ModelPath
    {
        get
        {
            var path = _options.ModelFilePath;
            return File.Exists(path) ? path : null;
        }
    }

    /// <summary>llama-server の実行ファイル：アプリと同じフォルダ、次に PATH。見つからなければ null。</summary>
    private static string? FindServerProgram()
    {
        var name = OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server";
        var folders = new List<string> { AppContext.BaseDirectory };
        folders.AddRange((Environment.GetEnvironmentVariable("PATH") ?? "")
            .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        return folders
            .Select(folder => Path.Combine(folder.Trim('"'), name))
            .FirstOrDefault(File.Exists);
    }

    public bool IsAvailable() => !_options.IsDisabled && ModelPath is not null && FindServerProgram() is not null;

    /// <summary>会話を送り、モデルの返答（choices[0].message.content）を返す。必要ならサーバーを起動する。</summary>
    public async Task<string> CompleteChatAsync(
        IReadOnlyList<LlamaChatMessage> messages,
        double temperature = 0.3,
        int maxTokens = 1024,
        CancellationToken cancellationToken = default)
    {
        var http = await EnsureStartedAsync(cancellationToken).ConfigureAwait(false);
        var body = new
        {
            messages = messages.Select(m => new { role = m.Role, content = m.Content }).ToArray(),
            temperature,
            max_tokens = maxTokens,
            stream = false,
        };
        using var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        using var response = await http.PostAsync("v1/chat/completions", content, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            var detail = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            throw new HttpRequestException($"llama-server が {(int)response.StatusCode} を返しました: {detail}", null, response.StatusCode);
        }

        var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        return json.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
    }

    private async Task<HttpClient> EnsureStartedAsync(CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        await _startLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_http is not null && _process is { HasExited: false })
                return _http;

            StopServer();
            if (_options.IsDisabled)
                throw new InvalidOperationException($"ローカルAIは無効に設定されています（{_options.DisabledEnvVar}）。");
            var model = ModelPath ?? throw new FileNotFoundException("モデルファイルが見つかりません。", _options.ModelFilePath);
            var server = FindServerProgram() ?? throw new FileNotFoundException("llama-server が見つかりません。");

            var port = FreeLoopbackPort();
            var start = new ProcessStartInfo(server)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                // stdin stays open while this process lives, so a child that watches it can end with it.
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { "-m", model, "--host", "127.0.0.1", "--port", port.ToString(CultureInfo.InvariantCulture), "-c", ContextSize.ToString(CultureInfo.InvariantCulture) })
                start.ArgumentList.Add(arg);

            _lastServerError = null;
            var process = Process.Start(start) ?? throw new InvalidOperationException("llama-server を起動できませんでした。");
            _process = process;
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, e) =>
            {
                if (!string.IsNullOrWhiteSpace(e.Data)) _lastServerError = e.Data;
            };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The server is on loopback: no proxy from the environment applies.
            var http = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = RequestTimeout };
            _http = http;
            await WaitUntilHealthyAsync(process, http, cancellationToken).ConfigureAwait(false);
            return http;
        }
        catch
        {
            StopServer();
            throw;
        }
        finally
        {
            _startLock.Release();
        }
    }

    private async Task WaitUntilHealthyAsync(Process process, HttpClient http, CancellationToken cancellationToken)
    {
        var deadline = Stopwatch.StartNew();
        while (deadline.Elapsed < StartupTimeout)
        {
            if (process.HasExited)
            {
                process.WaitForExit();
                throw new InvalidOperationException(
                    $"llama-server が終了しました（終了コード {process.ExitCode}）: {_lastServerError}");
            }

            using (var attempt = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                attempt.CancelAfter(TimeSpan.FromSeconds(2));
                try
                {
                    using var health = await http.GetAsync("health", attempt.Token).ConfigureAwait(false);
                    if (health.StatusCode == HttpStatusCode.OK)
                        return;
                }
                catch (Exception ex) when (ex is HttpRequestException || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
                {
                    // Not listening yet, or still loading the model.
                }
            }

            await Task.Delay(200, cancellationToken).ConfigureAwait(false);
        }

        throw new TimeoutException($"llama-server が {StartupTimeout.TotalSeconds:0} 秒以内に準備できませんでした。");
    }

    private static int FreeLoopbackPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        finally
        {
            listener.Stop();
        }
    }

    private void StopServer()
    {
        _http?.Dispose();
        _http = null;
        var process = _process;
        _process = null;
        if (process is null)
            return;
        try
        {
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
            // Already gone.
        }
        process.Dispose();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        StopServer();
    }
}
