using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended."
#pragma warning disable 114 // Disable "CS0114 '{derivedDto}.RaisePropertyChanged(String)' hides inherited member 'dtoBase.RaisePropertyChanged(String)'. To make the current member override that implementation, add the override keyword. Otherwise add the new keyword."
#pragma warning disable 472 // Disable "CS0472 The result of the expression is always 'false' since a value of type 'Int32' is never equal to 'null' of type 'Int32?'
#pragma warning disable 1573 // Disable "CS1573: Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Disable "CS1591: Missing XML comment for publicly visible type or member ..."
#pragma warning disable 8603 // Disable "CS8603: Possible null reference return"
#pragma warning disable 8625 // Disable "CS8625: Cannot convert null literal to non-nullable reference type."
#pragma warning disable 8618 // Disable "CS8618: Non-nullable property must contain a non-null value when exiting constructor."

namespace Fenrotec.Hub.Blazor.Infrastructure.Api
{
    using System = global::System;
    using UserBalanceInfo = global::SelreTia.Common.Models.Lox.UserBalanceInfo;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IApiClient
    {
        /// <param name="version">API Version</param>
        Task<CreateBrandResponse> CreateBrandEndpointAsync(string version, CreateBrandCommand body);
        /// <param name="version">API Version</param>
        Task<CreateBrandResponse> CreateBrandEndpointAsync(string version, CreateBrandCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<BrandResponse> GetBrandEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task<BrandResponse> GetBrandEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<UpdateBrandResponse> UpdateBrandEndpointAsync(string version, System.Guid id, UpdateBrandCommand body);
        /// <param name="version">API Version</param>
        Task<UpdateBrandResponse> UpdateBrandEndpointAsync(string version, System.Guid id, UpdateBrandCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task DeleteBrandEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task DeleteBrandEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<BrandResponsePagedList> SearchBrandsEndpointAsync(string version, SearchBrandsCommand body);
        /// <param name="version">API Version</param>
        Task<BrandResponsePagedList> SearchBrandsEndpointAsync(string version, SearchBrandsCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<CreateProductResponse> CreateProductEndpointAsync(string version, CreateProductCommand body);
        /// <param name="version">API Version</param>
        Task<CreateProductResponse> CreateProductEndpointAsync(string version, CreateProductCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<ProductResponse> GetProductEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task<ProductResponse> GetProductEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<UpdateProductResponse> UpdateProductEndpointAsync(string version, System.Guid id, UpdateProductCommand body);
        /// <param name="version">API Version</param>
        Task<UpdateProductResponse> UpdateProductEndpointAsync(string version, System.Guid id, UpdateProductCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task DeleteProductEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task DeleteProductEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<ProductResponsePagedList> SearchProductsEndpointAsync(string version, SearchProductsCommand body);
        /// <param name="version">API Version</param>
        Task<ProductResponsePagedList> SearchProductsEndpointAsync(string version, SearchProductsCommand body, CancellationToken cancellationToken);

        Task<RoleDto> GetRoleByIdEndpointAsync(string id);
        Task<RoleDto> GetRoleByIdEndpointAsync(string id, CancellationToken cancellationToken);

        Task DeleteRoleEndpointAsync(string id);
        Task DeleteRoleEndpointAsync(string id, CancellationToken cancellationToken);

        Task<System.Collections.Generic.ICollection<RoleDto>> GetRolesEndpointAsync();
        Task<System.Collections.Generic.ICollection<RoleDto>> GetRolesEndpointAsync(CancellationToken cancellationToken);

        Task<RoleDto> CreateOrUpdateRoleEndpointAsync(CreateOrUpdateRoleCommand body);
        Task<RoleDto> CreateOrUpdateRoleEndpointAsync(CreateOrUpdateRoleCommand body, CancellationToken cancellationToken);

        Task<RoleDto> GetRolePermissionsEndpointAsync(string id);
        Task<RoleDto> GetRolePermissionsEndpointAsync(string id, CancellationToken cancellationToken);

        Task UpdateRolePermissionsEndpointAsync(string id, UpdatePermissionsCommand body);
        Task UpdateRolePermissionsEndpointAsync(string id, UpdatePermissionsCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<CreateMessageResponse> CreateMessageEndpointAsync(string version, CreateMessageCommand body);
        /// <param name="version">API Version</param>
        Task<CreateMessageResponse> CreateMessageEndpointAsync(string version, CreateMessageCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<MessageResponse> GetMessageEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task<MessageResponse> GetMessageEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<UpdateMessageResponse> UpdateMessageEndpointAsync(string version, System.Guid id, UpdateMessageCommand body);
        /// <param name="version">API Version</param>
        Task<UpdateMessageResponse> UpdateMessageEndpointAsync(string version, System.Guid id, UpdateMessageCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task DeleteMessageEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task DeleteMessageEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<MessageResponsePagedList> SearchMessageListEndpointAsync(string version, SearchMessageListCommand body);
        /// <param name="version">API Version</param>
        Task<MessageResponsePagedList> SearchMessageListEndpointAsync(string version, SearchMessageListCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<UserBalanceInfo> GetLoxUserBalanceInfoEndpointAsync(string version);
        /// <param name="version">API Version</param>
        Task<UserBalanceInfo> GetLoxUserBalanceInfoEndpointAsync(string version, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<PackageResponse> GetPackageEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task<PackageResponse> GetPackageEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<UpdatePackageResponse> UpdatePackageEndpointAsync(string version, System.Guid id, UpdatePackageCommand body);
        /// <param name="version">API Version</param>
        Task<UpdatePackageResponse> UpdatePackageEndpointAsync(string version, System.Guid id, UpdatePackageCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task DeletePackageEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task DeletePackageEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task SearchPackageListEndpointAsync(string version, SearchPackageListCommand body);
        /// <param name="version">API Version</param>
        Task SearchPackageListEndpointAsync(string version, SearchPackageListCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<PackageOverviewDto> GetPackageOverviewEndpointAsync(string version, string userId);
        /// <param name="version">API Version</param>
        Task<PackageOverviewDto> GetPackageOverviewEndpointAsync(string version, string userId, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<OrderPackageResponse> OrderPackageEndpointAsync(string version, OrderPackageCommand body);
        /// <param name="version">API Version</param>
        Task<OrderPackageResponse> OrderPackageEndpointAsync(string version, OrderPackageCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<ActivatePackageResponse> ActivatePackageEndpointAsync(string version, ActivatePackageRequest body);
        /// <param name="version">API Version</param>
        Task<ActivatePackageResponse> ActivatePackageEndpointAsync(string version, ActivatePackageRequest body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<PackageOptionDtoPagedList> GetPackageOptionListEndpointAsync(string version, int? pageNumber, int? pageSize, bool? isActive, bool? isPopular, System.Collections.Generic.IEnumerable<string> orderBy);
        /// <param name="version">API Version</param>
        Task<PackageOptionDtoPagedList> GetPackageOptionListEndpointAsync(string version, int? pageNumber, int? pageSize, bool? isActive, bool? isPopular, System.Collections.Generic.IEnumerable<string> orderBy, CancellationToken cancellationToken);

        Task<CreateTenantResponse> CreateTenantEndpointAsync(CreateTenantCommand body);
        Task<CreateTenantResponse> CreateTenantEndpointAsync(CreateTenantCommand body, CancellationToken cancellationToken);

        Task<System.Collections.Generic.ICollection<TenantDetail>> GetTenantsEndpointAsync();
        Task<System.Collections.Generic.ICollection<TenantDetail>> GetTenantsEndpointAsync(CancellationToken cancellationToken);

        Task<TenantDetail> GetTenantByIdEndpointAsync(string id);
        Task<TenantDetail> GetTenantByIdEndpointAsync(string id, CancellationToken cancellationToken);

        Task<UpgradeSubscriptionResponse> UpgradeSubscriptionEndpointAsync(UpgradeSubscriptionCommand body);
        Task<UpgradeSubscriptionResponse> UpgradeSubscriptionEndpointAsync(UpgradeSubscriptionCommand body, CancellationToken cancellationToken);

        Task<ActivateTenantResponse> ActivateTenantEndpointAsync(string id);
        Task<ActivateTenantResponse> ActivateTenantEndpointAsync(string id, CancellationToken cancellationToken);

        Task<DisableTenantResponse> DisableTenantEndpointAsync(string id);
        Task<DisableTenantResponse> DisableTenantEndpointAsync(string id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<CreateTodoResponse> CreateTodoEndpointAsync(string version, CreateTodoCommand body);
        /// <param name="version">API Version</param>
        Task<CreateTodoResponse> CreateTodoEndpointAsync(string version, CreateTodoCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<GetTodoResponse> GetTodoEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task<GetTodoResponse> GetTodoEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<UpdateTodoResponse> UpdateTodoEndpointAsync(string version, System.Guid id, UpdateTodoCommand body);
        /// <param name="version">API Version</param>
        Task<UpdateTodoResponse> UpdateTodoEndpointAsync(string version, System.Guid id, UpdateTodoCommand body, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task DeleteTodoEndpointAsync(string version, System.Guid id);
        /// <param name="version">API Version</param>
        Task DeleteTodoEndpointAsync(string version, System.Guid id, CancellationToken cancellationToken);

        /// <param name="version">API Version</param>
        Task<TodoDtoPagedList> GetTodoListEndpointAsync(string version, PaginationFilter body);
        /// <param name="version">API Version</param>
        Task<TodoDtoPagedList> GetTodoListEndpointAsync(string version, PaginationFilter body, CancellationToken cancellationToken);

        /// <param name="tenant">Tenant ID</param>
        Task<TokenResponse> RefreshTokenEndpointAsync(string tenant, RefreshTokenCommand body);
        /// <param name="tenant">Tenant ID</param>
        Task<TokenResponse> RefreshTokenEndpointAsync(string tenant, RefreshTokenCommand body, CancellationToken cancellationToken);

        /// <param name="tenant">Tenant ID</param>
        Task<TokenResponse> TokenGenerationEndpointAsync(string tenant, TokenGenerationCommand body);
        /// <param name="tenant">Tenant ID</param>
        Task<TokenResponse> TokenGenerationEndpointAsync(string tenant, TokenGenerationCommand body, CancellationToken cancellationToken);

        Task<RegisterUserResponse> RegisterUserEndpointAsync(RegisterUserCommand body);
        Task<RegisterUserResponse> RegisterUserEndpointAsync(RegisterUserCommand body, CancellationToken cancellationToken);

        /// <param name="tenant">Tenant ID</param>
        Task<RegisterUserResponse> SelfRegisterUserEndpointAsync(string tenant, RegisterUserCommand body);
        /// <param name="tenant">Tenant ID</param>
        Task<RegisterUserResponse> SelfRegisterUserEndpointAsync(string tenant, RegisterUserCommand body, CancellationToken cancellationToken);

        Task UpdateUserEndpointAsync(UpdateUserCommand body);
        Task UpdateUserEndpointAsync(UpdateUserCommand body, CancellationToken cancellationToken);

        Task<UserDetail> GetMeEndpointAsync();
        Task<UserDetail> GetMeEndpointAsync(CancellationToken cancellationToken);

        Task<System.Collections.Generic.ICollection<UserDetail>> GetUsersListEndpointAsync();
        Task<System.Collections.Generic.ICollection<UserDetail>> GetUsersListEndpointAsync(CancellationToken cancellationToken);

        Task DeleteUserEndpointAsync(string id);
        Task DeleteUserEndpointAsync(string id, CancellationToken cancellationToken);

        Task<UserDetail> GetUserEndpointAsync(string id);
        Task<UserDetail> GetUserEndpointAsync(string id, CancellationToken cancellationToken);

        /// <param name="tenant">Tenant ID</param>
        Task ForgotPasswordEndpointAsync(string tenant, ForgotPasswordCommand body);
        /// <param name="tenant">Tenant ID</param>
        Task ForgotPasswordEndpointAsync(string tenant, ForgotPasswordCommand body, CancellationToken cancellationToken);

        Task ChangePasswordEndpointAsync(ChangePasswordCommand body);
        Task ChangePasswordEndpointAsync(ChangePasswordCommand body, CancellationToken cancellationToken);

        /// <param name="tenant">Tenant ID</param>
        Task ResetPasswordEndpointAsync(string tenant, ResetPasswordCommand body);
        /// <param name="tenant">Tenant ID</param>
        Task ResetPasswordEndpointAsync(string tenant, ResetPasswordCommand body, CancellationToken cancellationToken);

        Task<System.Collections.Generic.ICollection<string>> GetUserPermissionsAsync();
        Task<System.Collections.Generic.ICollection<string>> GetUserPermissionsAsync(CancellationToken cancellationToken);

        Task ToggleUserStatusEndpointAsync(string id, ToggleUserStatusCommand body);
        Task ToggleUserStatusEndpointAsync(string id, ToggleUserStatusCommand body, CancellationToken cancellationToken);

        Task AssignRolesToUserEndpointAsync(string id, AssignUserRoleCommand body);
        Task AssignRolesToUserEndpointAsync(string id, AssignUserRoleCommand body, CancellationToken cancellationToken);

        Task<System.Collections.Generic.ICollection<UserRoleDetail>> GetUserRolesEndpointAsync(string id);
        Task<System.Collections.Generic.ICollection<UserRoleDetail>> GetUserRolesEndpointAsync(string id, CancellationToken cancellationToken);

        Task<System.Collections.Generic.ICollection<AuditTrail>> GetUserAuditTrailEndpointAsync(System.Guid id);
        Task<System.Collections.Generic.ICollection<AuditTrail>> GetUserAuditTrailEndpointAsync(System.Guid id, CancellationToken cancellationToken);

        Task<string> ConfirmEmailEndpointAsync(string userId, string code, string tenant);
        Task<string> ConfirmEmailEndpointAsync(string userId, string code, string tenant, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Von Hand geschriebener Client im Stil des NSwag-Clients, nur mit den Endpunkten, die Connection aufruft:
    /// Pfade relativ zu HttpClient.BaseAddress, JSON hin und zurück (camelCase), jede Antwort außerhalb von
    /// 2xx wird zur ApiException mit Statuscode und Antworttext.
    /// </summary>
    public partial class ApiClient
    {
        private static readonly System.Text.Json.JsonSerializerOptions _settings = new(System.Text.Json.JsonSerializerDefaults.Web);
        private readonly HttpClient _httpClient;

        public ApiClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <param name="tenant">Tenant ID</param>
        public Task<TokenResponse> TokenGenerationEndpointAsync(string tenant, TokenGenerationCommand body)
        {
            var request = CreateRequest(HttpMethod.Post, "api/token", body);
            request.Headers.TryAddWithoutValidation("tenant", tenant);
            return SendAsync<TokenResponse>(request);
        }

        public Task<System.Collections.Generic.ICollection<UserDetail>> GetUsersListEndpointAsync()
        {
            return SendAsync<System.Collections.Generic.ICollection<UserDetail>>(CreateRequest(HttpMethod.Get, "api/users"));
        }

        public Task<UserDetail> GetMeEndpointAsync()
        {
            return SendAsync<UserDetail>(CreateRequest(HttpMethod.Get, "api/users/profile"));
        }

        /// <param name="version">API Version</param>
        public Task<CreateMessageResponse> CreateMessageEndpointAsync(string version, CreateMessageCommand body)
        {
            return SendAsync<CreateMessageResponse>(CreateRequest(HttpMethod.Post, $"api/v{System.Uri.EscapeDataString(version)}/messages", body));
        }

        /// <param name="version">API Version</param>
        public Task<PackageOverviewDto> GetPackageOverviewEndpointAsync(string version, string userId)
        {
            return SendAsync<PackageOverviewDto>(CreateRequest(HttpMethod.Get, $"api/v{System.Uri.EscapeDataString(version)}/packages/overview/{System.Uri.EscapeDataString(userId)}"));
        }

        /// <param name="version">API Version</param>
        public Task<OrderPackageResponse> OrderPackageEndpointAsync(string version, OrderPackageCommand body)
        {
            return SendAsync<OrderPackageResponse>(CreateRequest(HttpMethod.Post, $"api/v{System.Uri.EscapeDataString(version)}/packages/order", body));
        }

        /// <param name="version">API Version</param>
        public Task<ActivatePackageResponse> ActivatePackageEndpointAsync(string version, ActivatePackageRequest body)
        {
            return SendAsync<ActivatePackageResponse>(CreateRequest(HttpMethod.Post, $"api/v{System.Uri.EscapeDataString(version)}/packages/activate", body));
        }

        /// <param name="version">API Version</param>
        public Task<PackageOptionDtoPagedList> GetPackageOptionListEndpointAsync(string version, int? pageNumber, int? pageSize, bool? isActive, bool? isPopular, System.Collections.Generic.IEnumerable<string> orderBy)
        {
            // Nur gesetzte Parameter kommen in die Abfrage; orderBy wird je Eintrag wiederholt.
            var query = new System.Collections.Generic.List<string>();
            if (pageNumber != null) query.Add("pageNumber=" + pageNumber);
            if (pageSize != null) query.Add("pageSize=" + pageSize);
            if (isActive != null) query.Add("isActive=" + (isActive.Value ? "true" : "false"));
            if (isPopular != null) query.Add("isPopular=" + (isPopular.Value ? "true" : "false"));
            foreach (var item in orderBy ?? []) query.Add("orderBy=" + System.Uri.EscapeDataString(item));

            var url = $"api/v{System.Uri.EscapeDataString(version)}/package-options" + (query.Count > 0 ? "?" + string.Join("&", query) : "");
            return SendAsync<PackageOptionDtoPagedList>(CreateRequest(HttpMethod.Get, url));
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string url, object? body = null)
        {
            var request = new HttpRequestMessage(method, new System.Uri(url, System.UriKind.Relative));
            if (body != null)
                request.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body, _settings), System.Text.Encoding.UTF8, "application/json");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return request;
        }

        private async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            using (request)
            using (var response = await _httpClient.SendAsync(request).ConfigureAwait(false))
            {
                var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var status = (int)response.StatusCode;
                if (!response.IsSuccessStatusCode)
                    throw new ApiException($"Unerwarteter HTTP-Statuscode {status}.", status, responseText, null);

                return System.Text.Json.JsonSerializer.Deserialize<T>(responseText, _settings);
            }
        }
    }

    public partial class ApiException : System.Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public ApiException(string message, int statusCode, string response, System.Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public partial class TokenGenerationCommand
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public partial class TokenResponse
    {
        public string Token { get; set; }
    }

    public partial class UserDetail
    {
        public System.Guid Id { get; set; }
    }

    public partial class CreateMessageCommand
    {
        public string Receiver { get; set; }
        public string Message { get; set; }
        public string SenderId { get; set; }
        public string IpAddress { get; set; }
    }

    /// <summary>
    /// Antwort des SMS-Gateways; die Namen stehen so wie im JSON (parts_count, is_error, …).
    /// </summary>
    public partial class CreateMessageResponse
    {
        public int Parts_count { get; set; }
        public string Uuid { get; set; }
        public string Bulk_id { get; set; }
        public bool Is_error { get; set; }
        public string Error_message { get; set; }
        public int Status_code { get; set; }
    }

    public partial class PackageDto
    {
        public System.DateTime? Expiration { get; set; }
    }

    public partial class PackageOptionDto
    {
        public int PackageSize { get; set; }
        public double PricePerShortMessage { get; set; }
        public double TotalPrice { get; set; }
        public string Notes { get; set; }
        public bool IsPopular { get; set; }
        public bool IsActive { get; set; }
    }

    public partial class PackageOptionDtoPagedList
    {
        public System.Collections.Generic.ICollection<PackageOptionDto> Items { get; set; }
    }

    public partial class OrderPackageCommand
    {
        public int PackageSize { get; set; }
    }

    public partial class OrderPackageResponse
    {
        public System.Guid Id { get; set; }
        public bool IsError { get; set; }
        public string Error { get; set; }
    }

    public partial class ActivatePackageRequest
    {
        public System.Guid PackageId { get; set; }
        public string ConfirmationCode { get; set; }
    }

    public partial class ActivatePackageResponse
    {
        public System.Guid Id { get; set; }
        public bool IsError { get; set; }
        public string Error { get; set; }
        public bool MaxAttemptsReached { get; set; }
    }

    // Nur in IApiClient genannt; kein Aufrufer liest oder setzt ein Mitglied.
    public partial class ActivateTenantResponse { }
    public partial class AssignUserRoleCommand { }
    public partial class AuditTrail { }
    public partial class BrandResponse { }
    public partial class BrandResponsePagedList { }
    public partial class ChangePasswordCommand { }
    public partial class CreateBrandCommand { }
    public partial class CreateBrandResponse { }
    public partial class CreateOrUpdateRoleCommand { }
    public partial class CreateProductCommand { }
    public partial class CreateProductResponse { }
    public partial class CreateTenantCommand { }
    public partial class CreateTenantResponse { }
    public partial class CreateTodoCommand { }
    public partial class CreateTodoResponse { }
    public partial class DisableTenantResponse { }
    public partial class ForgotPasswordCommand { }
    public partial class GetTodoResponse { }
    public partial class MessageResponse { }
    public partial class MessageResponsePagedList { }
    public partial class PackageResponse { }
    public partial class PaginationFilter { }
    public partial class ProductResponse { }
    public partial class ProductResponsePagedList { }
    public partial class RefreshTokenCommand { }
    public partial class RegisterUserCommand { }
    public partial class RegisterUserResponse { }
    public partial class ResetPasswordCommand { }
    public partial class RoleDto { }
    public partial class SearchBrandsCommand { }
    public partial class SearchMessageListCommand { }
    public partial class SearchPackageListCommand { }
    public partial class SearchProductsCommand { }
    public partial class TenantDetail { }
    public partial class TodoDtoPagedList { }
    public partial class ToggleUserStatusCommand { }
    public partial class UpdateBrandCommand { }
    public partial class UpdateBrandResponse { }
    public partial class UpdateMessageCommand { }
    public partial class UpdateMessageResponse { }
    public partial class UpdatePackageCommand { }
    public partial class UpdatePackageResponse { }
    public partial class UpdatePermissionsCommand { }
    public partial class UpdateProductCommand { }
    public partial class UpdateProductResponse { }
    public partial class UpdateTodoCommand { }
    public partial class UpdateTodoResponse { }
    public partial class UpdateUserCommand { }
    public partial class UpgradeSubscriptionCommand { }
    public partial class UpgradeSubscriptionResponse { }
    public partial class UserRoleDetail { }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum PackageStatus
    {
        _0 = 0,
        _1 = 1,
        _2 = 2,
        _3 = 3,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum PackageType
    {
        _0 = 0,
        _1 = 1,
        _2 = 2,
    }
}
#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 472
#pragma warning restore 114
#pragma warning restore 108
#pragma warning restore 8603
#pragma warning restore 8625
#pragma warning restore 8618
