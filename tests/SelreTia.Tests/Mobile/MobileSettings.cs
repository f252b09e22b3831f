using System.Reflection;
using System.Security.Cryptography;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;

namespace SelreTia.Tests.Mobile;

/// <summary>
/// The two settings the mobile site reads through KeyValueHelper (the desktop app keeps them in
/// the database, the secret DPAPI-encrypted): a three-month renewal window and a JWT secret.
/// </summary>
public class MobileSettings : DispatchProxy
{
    public static readonly string JwtSecret = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    public static void Use() => KeyValueHelper.SetImplementation(Create<IKeyValueHelper, MobileSettings>());

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "get_ContractExtensionMonthTime" => 3,
        "get_MobileJwtSecret" => JwtSecret,
        _ => throw new NotSupportedException(method.Name),
    };
}
