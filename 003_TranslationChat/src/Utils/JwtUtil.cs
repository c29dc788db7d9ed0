using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace TranslationChat.Utils
{
    internal static class JwtUtil
    {
        private static readonly TimeSpan lifetime = TimeSpan.FromHours(1);

        /// <summary>
        /// The program's token for the room service: AppInfo's values as claims, with issue and
        /// expiry times. The service's signing key is not in this repository, so the token is
        /// unsigned (alg "none").
        /// </summary>
        public static string GenerateJWT(AppInfo appInfo)
        {
            DateTime now = DateTime.UtcNow;
            JwtSecurityToken token = new JwtSecurityToken(
                claims: new[]
                {
                    new Claim(nameof(AppInfo.USER_ID), appInfo.USER_ID),
                    new Claim(nameof(AppInfo.PLATFORM), appInfo.PLATFORM),
                    new Claim(nameof(AppInfo.PRODUCT_NAME), appInfo.PRODUCT_NAME),
                    new Claim(nameof(AppInfo.PRODUCT_VERSION), appInfo.PRODUCT_VERSION),
                    new Claim(JwtRegisteredClaimNames.Iat, EpochTime.GetIntDate(now).ToString(), ClaimValueTypes.Integer64),
                },
                expires: now.Add(lifetime));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }
    }
}
