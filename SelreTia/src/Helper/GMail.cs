/*
 * Init has to succeed first: it loads the OAuth secrets, keeps the account's token in a file store
 * under roaming AppData, and sets the credential that SendAsync requires for every request.
 * GetMailNumber and DownloadFiles run the same search through GetMessageIds, so the shown count
 * matches what a download would fetch at that moment. DownloadFiles walks each message's part
 * tree, saves the PDFs and then clears UNREAD, which keeps the message out of later searches.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using SelreTia.Common.Helper;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text.Json.Nodes;

namespace SelreTia.Helper
{
    /// <summary>
    /// Holt Vertrags-PDFs aus einem Gmail-Postfach: Anmeldung über Google OAuth (Zugangsdaten der
    /// App in "client_secret.json" neben der Exe), dann die Gmail-REST-API. Gezählt und geladen
    /// werden ungelesene Mails mit PDF-Anhang der letzten GoogleMailNewerThanDays Tage, höchstens
    /// GoogleMailMaxMessageNumber Stück.
    /// </summary>
    public class GMail
    {
        private const string ApiUrl = "https://gmail.googleapis.com/gmail/v1/users/me/messages";
        /// <summary>
        /// The modify scope is needed because DownloadFiles changes labels; reading alone would not
        /// cover the final modify request.
        /// </summary>
        private static readonly string[] Scopes = ["https://www.googleapis.com/auth/gmail.modify"];
        /// <summary>
        /// Shared by all instances. The bearer token goes on each request, not on the client, so
        /// different accounts never mix.
        /// </summary>
        private static readonly HttpClient Client = new();

        private readonly string _address;
        private readonly bool _changeOAuth;
        private UserCredential? _credential;

        public GMail(string address, bool changeOAuth = false)
        {
            _address = address?.Trim() ?? "";
            _changeOAuth = changeOAuth;
        }

        public bool IsValidGmailAddress()
        {
            // The parsed address must equal the input, which rejects forms with a display name in
            // angle brackets; the host check ignores case.
            return MailAddress.TryCreate(_address, out var mail)
                   && mail.Address == _address
                   && mail.Host.ToLowerInvariant() is "gmail.com" or "googlemail.com";
        }

        /// <summary>
        /// Meldet das Konto an; das Token wird pro Adresse gespeichert. Mit changeOAuth wird das
        /// gespeicherte Token verworfen, sodass Google die Zustimmung neu abfragt.
        /// </summary>
        public async Task<bool> Init()
        {
            try
            {
                var secretsPath = Path.Combine(AppContext.BaseDirectory, "client_secret.json");
                var secrets = (await GoogleClientSecrets.FromFileAsync(secretsPath)).Secrets;
                // The token is stored with the address as key, the same key AuthorizeAsync uses,
                // so the delete below removes only this account's token.
                var dataStore = new FileDataStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelreTia", "GMail"), true);
                if (_changeOAuth)
                    await dataStore.DeleteAsync<TokenResponse>(_address);

                _credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, Scopes, _address, CancellationToken.None, dataStore);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        public async Task<long> GetMailNumber()
        {
            return (await GetMessageIds()).Count;
        }

        /// <summary>
        /// Speichert die PDF-Anhänge der gefundenen Mails im Zielordner und markiert die Mails als
        /// gelesen; gibt die Zahl der gespeicherten PDFs zurück.
        /// </summary>
        public async Task<long> DownloadFiles(string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
            long saved = 0;

            foreach (var id in await GetMessageIds())
            {
                var message = await SendAsync(HttpMethod.Get, $"{ApiUrl}/{id}");
                // GetParts also yields the payload itself, so a message that is a single PDF
                // without multipart parts is still found.
                foreach (var part in GetParts(message?["payload"]))
                {
                    // Only the last path segment of the name is used, so the file lands directly
                    // in targetDirectory.
                    var fileName = Path.GetFileName(part["filename"]?.GetValue<string>() ?? "");
                    var attachmentId = part["body"]?["attachmentId"]?.GetValue<string>();
                    if (attachmentId == null || !fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) continue;

                    var attachment = await SendAsync(HttpMethod.Get, $"{ApiUrl}/{id}/attachments/{attachmentId}");
                    var data = attachment?["data"]?.GetValue<string>() ?? "";
                    // Gmail sends attachment data in base64url; missing data decodes to zero bytes
                    // and is saved as an empty file.
                    var bytes = System.Buffers.Text.Base64Url.DecodeFromChars(data);

                    // Gleichnamige Dateien im Importordner bleiben erhalten.
                    var target = Path.Combine(targetDirectory, fileName);
                    // If "a.pdf" exists, the name becomes "a (1).pdf", then "a (2).pdf", and so on
                    // until a free name is found.
                    for (var i = 1; File.Exists(target); i++)
                        target = Path.Combine(targetDirectory, $"{Path.GetFileNameWithoutExtension(fileName)} ({i}).pdf");

                    await File.WriteAllBytesAsync(target, bytes);
                    saved++;
                }

                // The mail is marked read only after all its PDFs are saved; if a request fails
                // before that, the exception leaves it unread for the next run.
                await SendAsync(HttpMethod.Post, $"{ApiUrl}/{id}/modify", new JsonObject { ["removeLabelIds"] = new JsonArray("UNREAD") });
            }

            return saved;
        }

        private async Task<List<string>> GetMessageIds()
        {
            var query = Uri.EscapeDataString($"is:unread has:attachment filename:pdf newer_than:{KeyValueHelper.Instance.GoogleMailNewerThanDays}d");
            var result = await SendAsync(HttpMethod.Get, $"{ApiUrl}?q={query}&maxResults={KeyValueHelper.Instance.GoogleMailMaxMessageNumber}");
            // A response without a messages array gives an empty list, so no results count as
            // zero.
            return result?["messages"]?.AsArray().Select(m => m!["id"]!.GetValue<string>()).ToList() ?? [];
        }

        private static IEnumerable<JsonNode> GetParts(JsonNode? part)
        {
            if (part == null) yield break;
            yield return part;
            foreach (var child in part["parts"]?.AsArray() ?? [])
                foreach (var nested in GetParts(child))
                    yield return nested;
        }

        private async Task<JsonNode?> SendAsync(HttpMethod method, string url, JsonNode? body = null)
        {
            if (_credential == null) throw new InvalidOperationException("GMail ist nicht initialisiert.");

            using var request = new HttpRequestMessage(method, url);
            // The credential supplies a current access token and refreshes it when it has expired.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _credential.GetAccessTokenForRequestAsync());
            if (body != null)
                request.Content = new StringContent(body.ToJsonString(), System.Text.Encoding.UTF8, "application/json");

            using var response = await Client.SendAsync(request);
            // A non-success status throws, and nothing here catches it, so the error reaches the
            // callers of GetMailNumber and DownloadFiles.
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }
    }
}
