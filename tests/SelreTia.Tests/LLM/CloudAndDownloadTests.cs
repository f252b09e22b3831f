/*
 * Tests the cloud prompt call and the model downloader against local servers on free ports. The
 * OpenAI client is pointed at a chat-completions server through environment variables. The
 * downloader runs several times against a Hugging Face style server that serves a temporary
 * repository. The runs cover a first download, a rerun that only verifies, and recovery from a
 * corrupt file plus a corrupt partial file.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using SelreTia.Common.LLM;
using SelreTia.Common.LLM.Local;

namespace SelreTia.Tests.LLM;

public class CloudAndDownloadTests
{
    [Fact]
    public async Task SendPromptToOpenAI_GetsTheAnswerOfTheConfiguredEndpoint()
    {
        await using var server = ChatCompletionsServer.Create(0);
        await server.StartAsync();
        // Port 0 gives a free port, which is known only from Urls after the server has started.
        string endpoint = server.Urls.Single() + "/v1";
        // The key and endpoint go through the OpenAI SDK's standard variables; they stay set for
        // the rest of the test process.
        Environment.SetEnvironmentVariable("OPENAI_API_KEY", "test");
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", endpoint);

        // The expected answer is the very prompt that was sent.
        Assert.Equal("[{\"Text\":\"Mobilfunkauftrag\"}]",
            await new OpenAi().SendPromptToOpenAI("[{\"Text\":\"Mobilfunkauftrag\"}]", OpenAiModel.Gpto4Mini));
    }

    [Fact]
    public async Task DownloadAsync_LoadsTheModelFolderVerifiesOnRerunAndReplacesCorruptFiles()
    {
        // Repository: the model folder beside genai_config.json, and a README the download skips.
        var root = Directory.CreateTempSubdirectory().FullName;
        var repository = Path.Combine(root, "owner", "model");
        Directory.CreateDirectory(Path.Combine(repository, "cpu"));
        File.WriteAllText(Path.Combine(repository, "README.md"), "Modell");
        File.WriteAllText(Path.Combine(repository, "cpu", "genai_config.json"), "{\"model\":{\"type\":\"qwen2\"}}");
        File.WriteAllText(Path.Combine(repository, "cpu", "tokenizer.json"), "{}");
        File.WriteAllBytes(Path.Combine(repository, "cpu", "model.onnx"), RandomNumberGenerator.GetBytes(300_000));

        // Two entries per page, so listing these files takes more than one page.
        await using var server = HuggingFaceServer.Create(0, root, pageSize: 2);
        await server.StartAsync();
        using var downloader = new HuggingFaceModelDownloader(baseUrl: server.Urls.Single());
        var model = new LocalModelInfo("Test", "Test", "owner/model", "0123abc", "", "", "", "");
        var target = Path.Combine(root, "target");
        var modelFile = Path.Combine(target, "model.onnx");

        // Only the folder holding genai_config.json is loaded, flat into the target folder, and
        // the README beside that folder is left out.
        Assert.Equal(target, await downloader.DownloadAsync(model, target, null, default));
        Assert.Equal(["genai_config.json", "model.onnx", "tokenizer.json"],
            Directory.GetFiles(target).Select(Path.GetFileName).Order());
        Assert.Equal(File.ReadAllBytes(Path.Combine(repository, "cpu", "model.onnx")), File.ReadAllBytes(modelFile));

        // A second run only verifies: the files stay untouched.
        var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // An old timestamp marks the file: if the rerun rewrote it, the time would change.
        File.SetLastWriteTimeUtc(modelFile, old);
        await downloader.DownloadAsync(model, target, null, default);
        Assert.Equal(old, File.GetLastWriteTimeUtc(modelFile));

        // A corrupt file is fetched again; a corrupt partial file is resumed by Range, fails the
        // checksum and is discarded, so the next run loads the whole file.
        var bytes = File.ReadAllBytes(modelFile);
        // Flipping one byte keeps the size but breaks the content.
        bytes[10] ^= 0xFF;
        File.WriteAllBytes(modelFile, bytes);
        // The partial file holds the first 1000 bytes of the corrupt data.
        File.WriteAllBytes(modelFile + ".part", bytes[..1000]);
        await Assert.ThrowsAsync<InvalidOperationException>(() => downloader.DownloadAsync(model, target, null, default));
        Assert.False(File.Exists(modelFile + ".part"));

        // With the partial file gone, this run loads the whole file again and the bytes match the
        // source.
        await downloader.DownloadAsync(model, target, null, default);
        Assert.Equal(File.ReadAllBytes(Path.Combine(repository, "cpu", "model.onnx")), File.ReadAllBytes(modelFile));
        Directory.Delete(root, true);
    }
}
