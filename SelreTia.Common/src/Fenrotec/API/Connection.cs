/*
 * Wraps a generated API client around one HttpClient to log in with an email, a password and a
 * tenant, and then call the user, message and package endpoints. The constructor takes each
 * setting from its arguments or falls back to KeyValueHelper.Instance. AuthenticateAsync fetches a
 * token and sets it as the bearer header on the shared HttpClient, which the ApiClient uses for
 * every later call. CheckConnectionAsync and GetCurrentUserId log in on every call, while the
 * other public methods log in only when no token is stored yet. The classes at the end are plain
 * data holders.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using SelreTia.Common.Helper;
using Fenrotec.Hub.Blazor.Infrastructure.Api;

namespace SelreTia.Common.Fenrotec.API
{
    public class Connection : IDisposable
    {
        private readonly HttpClient _httpClient;
        private readonly string _baseUrl;
        private readonly string _tenant;
        private readonly string _email;
        private readonly string _password;
        private readonly ApiClient _apiClient;
        
        /// <summary>
        /// Stays null until AuthenticateAsync gets a token. It is only tested for being empty and
        /// is never cleared, so after the first login the same token is reused for the life of the
        /// object.
        /// </summary>
        private string? _authToken;

        public Connection(string? serverAddress = null, string? email = null, string? password = null, string? tenant = null)
        {
            // Only a null argument falls back to the configured value. An empty string is not
            // null, so it is kept as given.
            _baseUrl = serverAddress ?? KeyValueHelper.Instance.FenrotecServerAddress;
            _email = email ?? KeyValueHelper.Instance.FenrotecEmail;
            _password = password ?? KeyValueHelper.Instance.FenrotecPassword;
            _tenant = tenant ?? KeyValueHelper.Instance.FenrotecTenant;

            // Sicherstellen, dass TLS 1.2 verwendet wird
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // new Uri throws here unless _baseUrl is an absolute URI. The timeout applies to each
            // request: 300 seconds, or five minutes.
            _httpClient = new HttpClient
            {
                BaseAddress = new Uri(_baseUrl),
                Timeout = TimeSpan.FromSeconds(300)
            };

            // Umstellung auf den offiziellen C# API Client aus swagger.json
            _apiClient = new ApiClient(_httpClient);
        }

        /// <summary>
        /// Connection Check mittels API
        /// </summary>
        public async Task<bool> CheckConnectionAsync()
        {
            try
            {
                await AuthenticateAsync();
                var users = await _apiClient.GetUsersListEndpointAsync();
                
                // The result is true only when the list has exactly one user; zero or two users
                // give false. Login and request failures are not turned into false; they reach the
                // caller as exceptions.
                return users.Count == 1;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<System.Guid> GetCurrentUserId()
        {
            try
            {
                // Any failure here, including a failed login, reaches the caller.
                await AuthenticateAsync();
                // The id comes from the endpoint for the logged-in user, so it belongs to the
                // account in _email.
                var user = await _apiClient.GetMeEndpointAsync();
                return user.Id;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sendet eine SMS mittels der Messages-API.
        /// </summary>
        public async Task<CreateMessageResponse> SendShortMessageAsync(string receiver, string message, string senderId = "", string ipAddress = "")
        {
            try
            {
                // The token is reused once it is set, so only the first call on this object logs
                // in.
                if (string.IsNullOrEmpty(_authToken))
                {
                    await AuthenticateAsync();
                }

                // Der Name des Service-Objekts aus der swagger.json ist "CreateMessageCommand"
                var request = new CreateMessageCommand
                {
                    Receiver = receiver,
                    Message = message,
                    SenderId = senderId,
                    IpAddress = ipAddress
                };

                // This endpoint is given "1.0" as its first argument, while the package endpoints
                // below are given "1".
                return await _apiClient.CreateMessageEndpointAsync("1.0", request);
            }
            catch (Exception ex)
            {
                // Every failure, including a failed login, is wrapped once more with an
                // SMS-specific message. The original exception stays in InnerException.
                throw new Exception($"Fehler beim Senden der SMS: {ex.Message}", ex);
            }
        }

        public async Task<PackageOverviewDto> GetPackageOverview(string userId)
        {
            try
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    await AuthenticateAsync();
                }

                // userId is passed through as a string, with no check here.
                return await _apiClient.GetPackageOverviewEndpointAsync("1", userId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<OrderPackageResponse> OrderManualPackage(int packageSize)
        {
            try
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    await AuthenticateAsync();
                }

                // Only PackageSize is set on the command; no range is checked before sending.
                OrderPackageCommand package = new OrderPackageCommand
                {
                    PackageSize = packageSize
                };

                return await _apiClient.OrderPackageEndpointAsync("1", package);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ActivatePackageResponse> ActivateManualPackage(Guid id, string confirmationCode)
        {
            try
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    await AuthenticateAsync();
                }

                ActivatePackageRequest package = new ActivatePackageRequest
                {
                    PackageId = id,
                    ConfirmationCode = confirmationCode,
                };

                return await _apiClient.ActivatePackageEndpointAsync("1", package);
            }
            catch (Exception ex)
            {
                // Failures do not reach the caller as exceptions. They come back as a response
                // with IsError set, Id set to Guid.Empty and the full exception text in Error, so
                // callers must check IsError.
                return new ActivatePackageResponse
                {
                    Id = Guid.Empty,
                    IsError = true,
                    Error = ex.ToString(),
                };
            }
        }

        public async Task<PackageOptionDtoPagedList> GetPackageOptionOverview()
        {
            try
            {
                if (string.IsNullOrEmpty(_authToken))
                {
                    await AuthenticateAsync();
                }

                // Passes null for all five remaining parameters of the list endpoint.
                return await _apiClient.GetPackageOptionListEndpointAsync("1", null, null, null, null, null);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Führt die Authentifizierung durch und ruft einen Token ab.
        /// </summary>
        private async Task AuthenticateAsync()
        {
            try
            {
                var command = new TokenGenerationCommand
                {
                    Email = _email,
                    Password = _password,
                };

                // The tenant is passed as the first argument of the token endpoint. The call runs
                // before any Authorization header exists on a new connection.
                var response = await _apiClient.TokenGenerationEndpointAsync(_tenant, command);

                // A null response and a response without a token are both refused. The
                // UnauthorizedAccessException thrown here is caught by the general catch below and
                // wrapped like any other failure.
                if (response?.Token != null)
                {
                    _authToken = response.Token;
                    // Setting the header on the shared HttpClient is what authenticates the
                    // ApiClient, because both use the same instance.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _authToken);
                }
                else
                {
                    throw new UnauthorizedAccessException("Login fehlgeschlagen: Kein Token in der Antwort enthalten.");
                }
            }
            catch (ApiException ex)
            {
                // ApiException also carries the HTTP status code and the raw response body, so
                // both are added to the message.
                string errorDetails = $"Status: {ex.StatusCode}, Response: {ex.Response}";
                throw new Exception($"Authentifizierung fehlgeschlagen: {ex.Message}. Details: {errorDetails}", ex);
            }
            catch (Exception ex)
            {
                throw new Exception($"Authentifizierung fehlgeschlagen: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gibt den HTTP Client frei.
        /// </summary>
        public void Dispose()
        {
            // After this call the ApiClient built on the same HttpClient can no longer send
            // requests.
            _httpClient?.Dispose();
        }
    }

    /// <summary>
    /// A plain data holder for a login with email, password and tenant; the login in this file uses
    /// TokenGenerationCommand instead.
    /// </summary>
    public class LoginRequest
    {
        public string? Email { get; set; }
        public string? Password { get; set; }
        public string? Tenant { get; set; }
    }

    /// <summary>
    /// Holds a token and its expiry time.
    /// </summary>
    public class LoginResponse
    {
        public string? Token { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    /// <summary>
    /// The user id here is a string, while GetCurrentUserId returns a Guid.
    /// </summary>
    public class UserInfo
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Email { get; set; }
    }

    /// <summary>
    /// A plain holder for a project's id, name and description.
    /// </summary>
    public class ProjectInfo
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
    }
}
