/*
 * Runs the local AI text polisher, assistant chat and social-post generator through
 * LlamaServerHost. The tests steer it only through the two environment variables named in Options:
 * the disable switch and the model file path. The constructor clears the switch and Dispose
 * restores both saved values, so the class belongs to the "Environment" collection, whose tests
 * run one at a time. UseModel writes the model file each test needs. "GGUF-dummy" gets a server
 * reply, "not a model" makes loading fail, and no file leaves no model. Without the AI, the
 * polisher falls back to offline tidying plus Trailer, and the chat returns Unavailable.
 */
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.LocalAi;

namespace SeimeiHandanPro.Tests;

/// <summary>
/// The local AI as App.ConfigureServices wires it, with the model pointed at a temporary file and
/// the llama-server stand-in (copied beside the tests) as the server.
/// </summary>
[Collection("Environment")]
public sealed class LocalAiTests : IDisposable
{
    /// <summary>
    /// The offline polisher appends this sentence after a blank line; the expected texts below are
    /// built from it.
    /// </summary>
    private const string Trailer = "本鑑定は姓名判断（熊崎式・五格法）上の傾向整理としてお読みください。";
    /// <summary>
    /// The chat service returns this message unchanged when the AI cannot run.
    /// </summary>
    private const string Unavailable = "このPCでは軽量AIが利用できないため、AIによる回答はできません。";

    /// <summary>
    /// The tests read only the two variable names and the expected file name directly; the other
    /// values only configure the host.
    /// </summary>
    private static readonly LocalAiOptions Options = new(
        AppFolderName: "SeimeiHandanPro",
        DisabledEnvVar: "SEIMEI_PRO_DISABLE_LLM",
        ModelFileEnvVar: "SEIMEI_PRO_LLM_MODEL",
        ExpectedModelFile: "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        DownloadUrl: "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        ModelSha256: "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        ModelBytes: 1_117_320_736);

    private readonly string _folder = Directory.CreateTempSubdirectory("localai-").FullName;
    /// <summary>
    /// Field initializers run before the constructor body, so these captures hold the values from
    /// before the constructor clears the disable switch.
    /// </summary>
    private readonly string? _savedDisabled = Environment.GetEnvironmentVariable(Options.DisabledEnvVar);
    private readonly string? _savedModel = Environment.GetEnvironmentVariable(Options.ModelFileEnvVar);
    /// <summary>
    /// Dispose shuts the host down before it restores the variables and deletes the folder.
    /// </summary>
    private readonly LlamaServerHost _host = new(Options);

    /// <summary>
    /// The disable switch is cleared so that a value set outside the test run cannot turn the AI
    /// off for every test.
    /// </summary>
    public LocalAiTests() => Environment.SetEnvironmentVariable(Options.DisabledEnvVar, null);

    public void Dispose()
    {
        _host.Dispose();
        Environment.SetEnvironmentVariable(Options.DisabledEnvVar, _savedDisabled);
        Environment.SetEnvironmentVariable(Options.ModelFileEnvVar, _savedModel);
        Directory.Delete(_folder, true);
    }

    /// <summary>Points the model variable at a file in the temp folder; null content leaves it missing.</summary>
    private void UseModel(string? content)
    {
        var path = Path.Combine(_folder, Options.ExpectedModelFile);
        // ASCII encoding writes no byte-order mark, so the file starts exactly with the given
        // content.
        if (content is not null) File.WriteAllText(path, content, Encoding.ASCII);
        // The variable is set even when no file was written, so it points at a path that does not
        // exist.
        Environment.SetEnvironmentVariable(Options.ModelFileEnvVar, path);
    }

    /// <summary>
    /// Each call builds a new polisher; the OfflineTextPolisher fallback is what produces Trailer
    /// in the results.
    /// </summary>
    private PolishReadingTextUseCase Polisher() => new(
        new LlamaServerTextPolisher(_host, "鑑定文を整えてください。", fallback: new OfflineTextPolisher(Trailer)));

    private AskAiAssistantUseCase Chat() => new(new LocalAiChatService(_host, unavailableMessage: Unavailable));

    [Theory]
    [InlineData(true, "GGUF-dummy")]
    [InlineData(false, null)]
    public async Task Polishing_without_ai_or_model_gives_the_tidied_text_with_its_trailer(bool disabled, string? model)
    {
        UseModel(model);
        // In the disabled case a model file exists, so only the switch set to "1" keeps the server
        // from being used.
        if (disabled) Environment.SetEnvironmentVariable(Options.DisabledEnvVar, "1");

        var result = await Polisher().ExecuteAsync("【五格の骨格】  \n\n\n人格は主運を担います。。\r\n");

        Assert.False(result.UsedLocalModel);
        // Worked example: the trailing spaces after the heading are removed, three line breaks
        // become one blank line, "。。" becomes "。", and the final CRLF is dropped before "\n\n" and
        // Trailer are added.
        Assert.Equal("【五格の骨格】\n\n人格は主運を担います。\n\n" + Trailer, result.Text);
    }

    [Fact]
    public async Task Polishing_through_the_server_gives_its_reply()
    {
        UseModel("GGUF-dummy");

        var result = await Polisher().ExecuteAsync("【五格の骨格】\n人格は主運を担います。");

        Assert.True(result.UsedLocalModel);
        // The expected reply is the input unchanged, with no trailer, showing that the server's
        // answer is used instead of the offline tidy-up.
        Assert.Equal("【五格の骨格】\n人格は主運を担います。", result.Text);
    }

    [Fact]
    public async Task A_server_that_fails_falls_back_to_the_offline_polisher()
    {
        // A file that is not a model makes the server fail to load it, which sends the polisher
        // down its fallback path.
        UseModel("not a model");

        var result = await Polisher().ExecuteAsync("人格は主運を担います。");

        Assert.False(result.UsedLocalModel);
        Assert.Equal("人格は主運を担います。\n\n" + Trailer, result.Text);
        // Mode explains that the local AI could not tidy the text, and Notes[0] carries the
        // server's load error.
        Assert.StartsWith("ローカルAIで整えられなかったため", result.Mode);
        Assert.Contains("failed to load model", result.Notes[0]);
    }

    [Fact]
    public async Task The_assistant_answers_through_the_server()
    {
        UseModel("GGUF-dummy");

        // The request carries a system prompt, the question and two earlier turns of the
        // conversation.
        var answer = await Chat().ExecuteAsync(new AiAssistantRequest(
            "あなたはアシスタントです。", "人格ってどんな格ですか？", [new(true, "こんにちは"), new(false, "ご質問をどうぞ。")]));

        // The answer is the question unchanged.
        Assert.Equal("人格ってどんな格ですか？", answer);
    }

    [Fact]
    public async Task The_assistant_gives_the_unavailable_message_when_the_ai_is_off()
    {
        UseModel("GGUF-dummy");
        // The model file is present, so only the disable switch produces the unavailable message.
        Environment.SetEnvironmentVariable(Options.DisabledEnvVar, "1");

        Assert.Equal(Unavailable, await Chat().ExecuteAsync(new AiAssistantRequest("system", "人格とは？")));
    }

    [Fact]
    public async Task The_offline_composer_writes_a_post_for_the_date_and_theme_without_forbidden_terms()
    {
        // The offline composer needs no host. Its last list holds names to hide from the post,
        // with the full name before the surname alone.
        var post = await new GenerateSocialPostUseCase(new OfflineSocialPostComposer()).ExecuteAsync(new SocialPostRequest(
            new DateOnly(2025, 5, 3), "佐藤太郎さんの人格は24画（大吉）です。", ["#姓名判断", "#占い"], ["佐藤太郎", "佐藤"]));

        Assert.False(post.UsedLocalModel);
        // The header gives the month, the day and （土）, since the request date is a Saturday. The
        // full name is replaced as a whole, so "佐藤太郎さん" becomes "○○さん" rather than leaving part of
        // the name behind.
        Assert.StartsWith("【5月3日（土）の姓名判断メモ】\n○○さんの人格は24画（大吉）です。\n", post.Text);
        // The hashtags close the post, joined by single spaces.
        Assert.EndsWith("#姓名判断 #占い", post.Text);
    }

    [Fact]
    public async Task The_generator_writes_the_post_through_the_server()
    {
        UseModel("GGUF-dummy");
        // The generator receives the host and an offline composer; in this test the server
        // answers.
        var generator = new LlamaServerSocialPostGenerator(_host, new OfflineSocialPostComposer());

        var post = await new GenerateSocialPostUseCase(generator).ExecuteAsync(new SocialPostRequest(
            new DateOnly(2025, 5, 3), "人格24画（大吉）。", ["#姓名判断"], ["太郎"]));

        Assert.True(post.UsedLocalModel);
        // The topic text appears in the post after the 話題： label.
        Assert.Contains("話題：人格24画（大吉）。", post.Text);
    }
}
