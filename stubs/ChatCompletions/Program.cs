// Stand-in for an OpenAI-compatible chat-completions endpoint (OpenAI, Mistral): no language model runs here, so the assistant answers with the last user message.
using System.Text.Json.Nodes;

// Usage: ChatCompletions <port>  — listens on http://127.0.0.1:<port>/v1/chat/completions
ChatCompletionsServer.Create(int.Parse(args[0])).Run();

public static class ChatCompletionsServer
{
    /// <summary>Builds the server on 127.0.0.1; port 0 takes a free port (see app.Urls after start).</summary>
    public static WebApplication Create(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            var messages = body?["messages"] as JsonArray;
            var lastUser = messages?.LastOrDefault(m => (string?)m?["role"] == "user");
            if (lastUser is null)
                return Results.BadRequest(new { error = new { message = "messages must contain a user message" } });

            // Content is a string or a list of parts, of which the text parts count.
            var content = lastUser["content"];
            string text = content is JsonArray parts
                ? string.Concat(parts.Select(p => (string?)p?["text"]))
                : (string?)content ?? "";
            return Results.Json(new
            {
                id = "chatcmpl-" + Guid.NewGuid().ToString("N"),
                @object = "chat.completion",
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                model = (string?)body?["model"],
                choices = new[]
                {
                    new { index = 0, message = new { role = "assistant", content = text }, finish_reason = "stop" }
                }
            });
        });
        return app;
    }
}
