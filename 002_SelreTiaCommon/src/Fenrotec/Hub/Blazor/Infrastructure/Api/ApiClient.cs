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

namespace Fenrotec.Hub.Blazor.Infrastructure.Api
{
    using System = global::System;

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
