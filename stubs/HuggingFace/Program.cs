// Stand-in for the Hugging Face model hub as HuggingFaceModelDownloader uses it: each folder <root>/<owner>/<name> is served as a repository (any revision gives the folder as it is).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

// Usage: HuggingFace <port> <root folder> [page size]
HuggingFaceServer.Create(int.Parse(args[0]), args[1], args.Length > 2 ? int.Parse(args[2]) : 1000).Run();

public static class HuggingFaceServer
{
    // File types the hub keeps in Git LFS: the tree lists them with their SHA-256 in "lfs".
    private static readonly string[] LfsExtensions = [".onnx", ".data", ".bin", ".safetensors"];

    /// <summary>
    /// Tree listing (GET /api/models/{owner}/{name}/tree/{revision}/{folder}, paged through the
    /// Link header) and file download with Range (GET /{owner}/{name}/resolve/{revision}/{path}).
    /// Port 0 takes a free port (see app.Urls after start).
    /// </summary>
    public static WebApplication Create(int port, string root, int pageSize = 1000)
    {
        root = Path.GetFullPath(root);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        app.MapGet("/api/models/{owner}/{name}/tree/{revision}/{**folder}",
            (HttpContext context, string owner, string name, string? folder, bool? recursive, int? cursor) =>
            {
                string repository = Path.Combine(root, owner, name);
                string directory = Path.Combine(repository, folder ?? "");
                if (!Directory.Exists(directory))
                    return Results.NotFound(new { error = "Entry not found" });

                var paths = Directory.EnumerateFileSystemEntries(directory, "*",
                        recursive == true ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Select(p => Path.GetRelativePath(repository, p).Replace('\\', '/'))
                    .Order(StringComparer.Ordinal)
                    .ToList();
                int start = cursor ?? 0;
                if (start + pageSize < paths.Count)
                {
                    var request = context.Request;
                    context.Response.Headers.Link = $"<{request.Scheme}://{request.Host}{request.Path}" +
                        $"?recursive={(recursive == true ? "true" : "false")}&cursor={start + pageSize}>; rel=\"next\"";
                }
                return Results.Json(new JsonArray([.. paths.Skip(start).Take(pageSize).Select(p => Entry(repository, p))]));
            });

        app.MapGet("/{owner}/{name}/resolve/{revision}/{**path}", (string owner, string name, string path) =>
        {
            string file = Path.Combine(root, owner, name, path);
            return File.Exists(file)
                ? Results.File(file, "application/octet-stream", enableRangeProcessing: true)
                : Results.NotFound(new { error = "Entry not found" });
        });
        return app;
    }

    /// <summary>
    /// A file carries its git blob SHA-1 as "oid"; an LFS file is stored as a pointer, so "size"
    /// and "oid" describe the pointer and "lfs" holds the real size and SHA-256.
    /// </summary>
    private static JsonObject Entry(string repository, string path)
    {
        string full = Path.Combine(repository, path);
        if (Directory.Exists(full))
            return new JsonObject { ["type"] = "directory", ["path"] = path, ["size"] = 0 };

        long size = new FileInfo(full).Length;
        if (!LfsExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase))
        {
            using var stream = File.OpenRead(full);
            return new JsonObject { ["type"] = "file", ["path"] = path, ["size"] = size, ["oid"] = GitBlobSha1(stream, size) };
        }

        string sha256;
        using (var stream = File.OpenRead(full))
            sha256 = Convert.ToHexStringLower(SHA256.HashData(stream));
        byte[] pointer = Encoding.ASCII.GetBytes(
            $"version https://git-lfs.github.com/spec/v1\noid sha256:{sha256}\nsize {size}\n");
        return new JsonObject
        {
            ["type"] = "file",
            ["path"] = path,
            ["size"] = pointer.Length,
            ["oid"] = GitBlobSha1(new MemoryStream(pointer), pointer.Length),
            ["lfs"] = new JsonObject { ["oid"] = sha256, ["size"] = size, ["pointerSize"] = pointer.Length }
        };
    }

    // Git hashes a blob as "blob <size>\0" followed by the content.
    private static string GitBlobSha1(Stream content, long size)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1);
        hash.AppendData(Encoding.ASCII.GetBytes($"blob {size}\0"));
        var buffer = new byte[81920];
        int read;
        while ((read = content.Read(buffer)) > 0)
            hash.AppendData(buffer, 0, read);
        return Convert.ToHexStringLower(hash.GetHashAndReset());
    }
}
