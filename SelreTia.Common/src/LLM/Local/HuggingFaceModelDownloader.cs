/*
 * Downloads an onnxruntime-genai model from a Hugging Face hub and verifies it. It reads the
 * repository tree page by page and picks the folder that holds genai_config.json. Each file in
 * that folder is streamed into a flat target directory through a ".part" file, resuming with an
 * HTTP Range request where possible. The bytes feed an incremental SHA256 (for LFS files) or Git
 * blob SHA1 (for all others), and only a verified file is moved to its final name. Progress is
 * reported as cumulative bytes over the expected total of all selected files.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Lädt ein onnxruntime-genai-Modell von Hugging Face per HTTPS nach und prüft jede Datei gegen die
/// Prüfsumme des Stands aus <see cref="LocalModelInfo"/>.
/// </summary>
public sealed class HuggingFaceModelDownloader : IDisposable
{
    private const string DefaultBaseUrl = "https://huggingface.co";
    /// <summary>
    /// One MiB, used both as the FileStream buffer size and as the read buffer for copying and
    /// hashing.
    /// </summary>
    private const int BufferSize = 1024 * 1024;
    private readonly HttpClient _http;
    private readonly string _baseUrl;

    /// <summary>
    /// Without a base URL the hub comes from the environment variable HF_ENDPOINT, else huggingface.co.
    /// </summary>
    public HuggingFaceModelDownloader(HttpMessageHandler? handler = null, string? baseUrl = null)
    {
        // With a handler supplied, requests go through it, and disposing this client also disposes
        // that handler.
        _http = handler is null ? new HttpClient() : new HttpClient(handler);
        // Sets the timeout to infinite, so a stalled transfer only ends through the cancellation
        // token.
        _http.Timeout = Timeout.InfiniteTimeSpan; // grosse LFS-Dateien; der Abbruch läuft über ct
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("SelreTia/1.0");
        _baseUrl = (baseUrl ?? Environment.GetEnvironmentVariable("HF_ENDPOINT") ?? DefaultBaseUrl).TrimEnd('/');
    }

    /// <summary>
    /// Lädt alle Dateien des Modells direkt unter <paramref name="targetDirectory"/>. Bereits heruntergeladene
    /// Dateien (gleiche Größe) werden nur noch geprüft, angebrochene durch einen HTTP-Range-Request
    /// fortgesetzt. Jede fertige Datei wird per SHA256 bzw. Git-blob-SHA1 geprüft.
    /// </summary>
    public async Task<string> DownloadAsync(LocalModelInfo model, string targetDirectory,
        IProgress<ModelDownloadProgress>? progress, CancellationToken ct)
    {
        var allFiles = await ListFilesAsync(model.Repository, model.Revision, model.Folder, ct);

        // Die Konfiguration bestimmt den Modellordner; geladen werden nur die Dateien direkt daneben.
        var config = allFiles.Where(f => Path.GetFileName(f.Path) == "genai_config.json").OrderBy(f => f.Path, StringComparer.Ordinal).FirstOrDefault()
            ?? throw new InvalidOperationException($"Im Repository {model.Repository} wurde unter '{model.Folder}' kein onnxruntime-genai-Modell (genai_config.json) gefunden.");
        // With several configs, the ordinal-first path wins; for "cpu/int4/genai_config.json" the
        // model folder becomes "cpu/int4".
        string modelFolder = ParentOf(config.Path);
        // Keeps only direct siblings of the config, so nested subfolders and dot-files such as
        // ".gitattributes" are not downloaded and file names stay unique in the flat target.
        var files = allFiles.Where(f => ParentOf(f.Path) == modelFolder && !Path.GetFileName(f.Path).StartsWith('.')).ToList();
        long total = files.Sum(f => f.Size), done = 0;
        Directory.CreateDirectory(targetDirectory);

        foreach (var file in files)
        {
            ct.ThrowIfCancellationRequested();
            string name = Path.GetFileName(file.Path);
            string destination = Path.Combine(targetDirectory, name);

            // Wiederaufnahme: bereits vollständige Datei (richtige Größe und Prüfsumme) wird nicht nochmal geladen
            if (File.Exists(destination) && new FileInfo(destination).Length == file.Size
                && await HasExpectedHashAsync(destination, file, ct))
            {
                // An already verified file counts fully toward progress without any network
                // access.
                done += file.Size;
                progress?.Report(new ModelDownloadProgress(done, total, name));
                continue;
            }

            long doneBefore = done;
            // Reports a running total; for example, with 300 MB done, a file 40 MB in reports 340
            // MB, and resumed bytes are included from the first report.
            await DownloadFileAsync(model, file, destination, bytes => progress?.Report(new ModelDownloadProgress(doneBefore + bytes, total, name)), ct);
            done += file.Size;
        }

        // Rechecks the assembled directory as a whole before it is returned to the caller.
        if (!OnnxGenAiEngine.IsModelDirectory(targetDirectory))
            throw new InvalidOperationException($"Download unvollständig: In '{targetDirectory}' fehlt die genai_config.json.");
        return targetDirectory;
    }

    /// <summary>Listet die Dateien des Repositories (rekursiv, mit LFS-SHA256) über die HF-Tree-API.</summary>
    private async Task<List<RepoFile>> ListFilesAsync(string repository, string revision, string folder, CancellationToken ct)
    {
        // An empty folder lists the whole repository from its root.
        string folderPart = string.IsNullOrEmpty(folder) ? string.Empty : "/" + EscapePath(folder);
        // The revision is escaped as a single segment, so a slash inside it becomes %2F; the
        // repository is inserted as-is so its owner/name slash stays a path separator.
        string? url = $"{_baseUrl}/api/models/{repository}/tree/{Uri.EscapeDataString(revision)}{folderPart}?recursive=true";

        var files = new List<RepoFile>();
        // Repeats until the response carries no "next" Link, collecting entries from every page.
        while (url != null)
        {
            using var response = await _http.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"Dateiliste von {repository} (Stand {revision}) nicht abrufbar ({(int)response.StatusCode} {response.ReasonPhrase}).");

            using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct));
            foreach (var entry in json.RootElement.EnumerateArray())
            {
                // Directory entries are skipped; only files carry a size and object id.
                if (entry.GetProperty("type").GetString() != "file") continue;
                // LFS-Dateien tragen Groesse und SHA256 im 'lfs'-Objekt, 'size'/'oid' beziehen sich dann auf den Pointer
                bool lfs = entry.TryGetProperty("lfs", out var lfsInfo);
                // GitOid is always stored, but for LFS files it is the pointer's id, so hashing
                // relies on Sha256 whenever it is set.
                files.Add(new RepoFile(
                    Path: entry.GetProperty("path").GetString()!,
                    Size: lfs ? lfsInfo.GetProperty("size").GetInt64() : entry.GetProperty("size").GetInt64(),
                    GitOid: entry.GetProperty("oid").GetString()!,
                    Sha256: lfs ? lfsInfo.GetProperty("oid").GetString() : null));
            }
            url = NextPageUrl(response);
        }
        return files;
    }

    /// <summary>Lädt eine einzelne Datei (mit Wiederaufnahme) und prüft sie danach gegen die erwartete Prüfsumme.</summary>
    private async Task DownloadFileAsync(LocalModelInfo model, RepoFile file, string destination, Action<long> reportBytes, CancellationToken ct)
    {
        string url = $"{_baseUrl}/{model.Repository}/resolve/{Uri.EscapeDataString(model.Revision)}/{EscapePath(file.Path)}";
        string partial = destination + ".part";
        // An existing partial file marks where to resume.
        long resumeFrom = File.Exists(partial) ? new FileInfo(partial).Length : 0;
        // A partial file as long as the expected size, or longer, is discarded and downloaded
        // again rather than trusted.
        if (resumeFrom >= file.Size) resumeFrom = 0;

        var hash = CreateHash(file);
        try
        {
            // Feeds the already present bytes into the hash first, so the final digest covers the
            // whole file, not only the resumed tail.
            if (resumeFrom > 0) await AppendFileToHashAsync(partial, hash, ct);

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (resumeFrom > 0)
                request.Headers.Range = new RangeHeaderValue(resumeFrom, null);

            long written = 0;
            // ResponseHeadersRead lets the body stream to disk instead of being buffered in
            // memory.
            using (var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct))
            {
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException($"Download von {file.Path} fehlgeschlagen ({(int)response.StatusCode} {response.ReasonPhrase}).");

                // Server ignoriert die Range-Anfrage oder liefert andere Bytes: neu beginnen
                if (resumeFrom > 0 && (response.StatusCode != HttpStatusCode.PartialContent
                    || response.Content.Headers.ContentRange?.From != resumeFrom))
                {
                    // The old digest includes the partial bytes that FileMode.Create is about to
                    // truncate, so a fresh hash is needed; for non-LFS files it again starts with
                    // the blob header.
                    hash.Dispose();
                    hash = CreateHash(file);
                    resumeFrom = 0;
                }

                await using Stream source = await response.Content.ReadAsStreamAsync(ct);
                await using var target = new FileStream(partial,
                    resumeFrom > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, useAsync: true);

                // The written count includes the resumed prefix, so it can be compared directly
                // with the full file size.
                written = resumeFrom;
                reportBytes(written);

                var buffer = new byte[BufferSize];
                var sinceLastReport = Stopwatch.StartNew();
                int read;
                while ((read = await source.ReadAsync(buffer, ct)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), ct);
                    hash.AppendData(buffer, 0, read);
                    written += read;
                    // Throttles progress callbacks to at most one every 250 ms.
                    if (sinceLastReport.ElapsedMilliseconds >= 250) { reportBytes(written); sinceLastReport.Restart(); }
                }
                reportBytes(written);
            }

            // On a size or checksum mismatch, deleting the partial file makes the next attempt
            // start from zero.
            if (written != file.Size || !IsExpected(hash, file))
            {
                File.Delete(partial);
                throw new InvalidOperationException($"{Path.GetFileName(file.Path)} stimmt nicht mit dem Stand {model.Revision} von {model.Repository} überein (Größe oder Prüfsumme). Download verworfen.");
            }
        }
        finally
        {
            // Disposes whichever hash instance is current, including one that replaced the first.
            hash.Dispose();
        }
        // Runs only after verification succeeds; overwrite replaces an older destination that
        // failed the size or hash check.
        File.Move(partial, destination, overwrite: true);
    }

    /// <summary>Prüfsumme einer bereitliegenden Datei (SHA256 bei LFS, Git-blob-SHA1 sonst).</summary>
    private static async Task<bool> HasExpectedHashAsync(string path, RepoFile file, CancellationToken ct)
    {
        using var hash = CreateHash(file);
        await AppendFileToHashAsync(path, hash, ct);
        return IsExpected(hash, file);
    }

    private static async Task AppendFileToHashAsync(string path, IncrementalHash hash, CancellationToken ct)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);
        var buffer = new byte[BufferSize];
        int read;
        while ((read = await stream.ReadAsync(buffer, ct)) > 0) hash.AppendData(buffer, 0, read);
    }

    /// <summary>Für LFS-Dateien wird SHA256 geprüft; andere Dateien haben im Tree nur die Git-blob-SHA1 ("blob $size\0").</summary>
    private static IncrementalHash CreateHash(RepoFile file)
    {
        if (file.Sha256 != null)
            return IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        // Git hashes a blob header before the content; for a 12-byte file the SHA1 input is "blob
        // 12\0" followed by its 12 bytes.
        hash.AppendData(Encoding.ASCII.GetBytes($"blob {file.Size}\0"));
        return hash;
    }

    private static bool IsExpected(IncrementalHash hash, RepoFile file)
        => string.Equals(Convert.ToHexString(hash.GetHashAndReset()), file.Sha256 ?? file.GitOid, StringComparison.OrdinalIgnoreCase);

    private static string ParentOf(string path)
    {
        int slash = path.LastIndexOf('/');
        // "a/b/c.json" yields "a/b", and a path without a slash yields the empty root folder.
        return slash < 0 ? string.Empty : path[..slash];
    }

    /// <summary>Kodiert einen Repository-Pfad segmentweise für die URL (Leerzeichen u.a.), '/' bleibt erhalten.</summary>
    private static string EscapePath(string path)
        => string.Join("/", path.Split('/').Select(Uri.EscapeDataString));

    /// <summary>Folgeseite aus dem Link-Header.</summary>
    private static string? NextPageUrl(HttpResponseMessage response)
    {
        // No Link header means this was the last page.
        if (!response.Headers.TryGetValues("Link", out var values))
            return null;
        // Splits the header into its comma-separated links and returns the URL between the angle
        // brackets of the one marked rel="next".
        foreach (var value in values.SelectMany(v => v.Split(',')))
        {
            if (value.Contains("rel=\"next\"", StringComparison.Ordinal)
                && value.IndexOf('<') is int open and >= 0 && value.IndexOf('>') is int close && close > open)
                return value[(open + 1)..close];
        }
        return null;
    }

    public void Dispose() => _http.Dispose();

    /// <summary>
    /// Sha256 is set only for LFS files; Size is the real content size in both cases.
    /// </summary>
    private sealed record RepoFile(string Path, long Size, string GitOid, string? Sha256);
}
