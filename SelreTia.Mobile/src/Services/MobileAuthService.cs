using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using SelreTia.Common.Interfaces;

namespace SelreTia.Mobile.Services;

/// <summary>
/// Meldet ein Smartphone über den Zugangsschlüssel aus dem QR-Code eines Benutzers an und prüft
/// das dabei ausgestellte JWT. Der Schlüssel zum Signieren (KeyValueHelper.MobileJwtSecret,
/// Base64) wird von Startup übergeben.
/// </summary>
public class MobileAuthService
{
    private readonly IUserService _userService;
    private readonly SymmetricSecurityKey _signingKey;

    public MobileAuthService(IUserService userService, string jwtSecret)
    {
        _userService = userService;
        _signingKey = new SymmetricSecurityKey(Convert.FromBase64String(jwtSecret));
    }

    /// <summary>
    /// Gibt ein signiertes JWT für den Benutzer mit diesem Zugangsschlüssel zurück, sonst null.
    /// Die Anmeldung wird als LastMobileAccessDate beim Benutzer gespeichert.
    /// </summary>
    public async Task<string?> LoginAsync(string accessToken)
    {
        var user = await _userService.GetByAccessTokenAsync(accessToken);
        if (user == null)
            return null;

        user.LastMobileAccessDate = DateTime.Now;
        await _userService.UpsertAsync(user);

        var token = new JwtSecurityToken(
            claims: [new Claim(ClaimTypes.NameIdentifier, user.UniqueIdentifier.ToString()), new Claim(ClaimTypes.Name, user.UserName)],
            expires: DateTime.UtcNow.AddHours(12),
            signingCredentials: new SigningCredentials(_signingKey, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    /// <summary>
    /// Prüft Signatur und Ablaufzeit des Tokens.
    /// </summary>
    public bool ValidateJwtToken(string token)
    {
        try
        {
            new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                IssuerSigningKey = _signingKey,
                ValidateIssuer = false,
                ValidateAudience = false
            }, out _);
            return true;
        }
        catch (Exception ex) when (ex is SecurityTokenException or ArgumentException)
        {
            return false;
        }
    }
}
