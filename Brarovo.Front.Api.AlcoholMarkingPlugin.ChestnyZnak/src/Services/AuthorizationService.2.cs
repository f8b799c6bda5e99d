/*
 * Runs a two-step login against the marking service for an inn and certificate pair and keeps the
 * resulting tokens in memory. LogIn first fetches a challenge from auth/key, then signs its data
 * with the certificate and posts it to auth/simpleSignIn to get the bearer token that
 * HttpCallService reads through GetAuthenticationToken. All three dictionaries are keyed by the
 * same (inn, certificate) tuple. The sign-in time recorded after a successful exchange lets later
 * LogIn calls skip both requests for ten hours, and DropTokenCache clears a pair so that the next
 * LogIn repeats the full exchange.
 */
using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Model.Enums;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services.Interfaces;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    internal sealed class AuthorizationService : IAuthorizationService
    {
        private readonly IServiceFactory serviceFactory;
        /// <summary>
        /// Number of hours a token is reused before LogIn requests new ones; IsCachedTokenValid
        /// compares against it.
        /// </summary>
        private const int TokenLifetimeInHours = 10;

        /// <summary>
        /// Returns null when no sign-in has finished for the pair, and HttpCallService then sends
        /// requests without an Authorization header.
        /// </summary>
        public AuthenticationToken GetAuthenticationToken(string inn, CertificateConfigModel certificate)
        {
            return AuthenticationToken.ContainsKey((inn, certificate)) ? AuthenticationToken[(inn, certificate)] : null;
        }

        /// <summary>
        /// Time of the last successful sign-in for each pair. Only SignIn writes it, so a challenge
        /// that was fetched but never exchanged does not count as cached.
        /// </summary>
        private System.Collections.Generic.Dictionary<(string, CertificateConfigModel), DateTime?> cachedTokenDateTime =
            new System.Collections.Generic.Dictionary<(string, CertificateConfigModel), DateTime?>();


        private readonly Lazy<ILogAlcoholMarkingPlugin> log = new Lazy<ILogAlcoholMarkingPlugin>(
            () => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

        private System.Collections.Generic.Dictionary<(string, CertificateConfigModel), AuthorizationToken> AuthorizationToken { get; } = new System.Collections.Generic.Dictionary<(string, CertificateConfigModel), AuthorizationToken>();
        private System.Collections.Generic.Dictionary<(string, CertificateConfigModel), AuthenticationToken> AuthenticationToken { get; } = new System.Collections.Generic.Dictionary<(string, CertificateConfigModel), AuthenticationToken>();

        public AuthorizationService(IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
        }

        /// <summary>
        /// Authorize must run before SignIn because SignIn signs the Data of the challenge that
        /// Authorize stored for the same pair.
        /// </summary>
        public async Task LogIn(string inn, CertificateConfigModel certificate)
        {
            await this.Authorize(inn, certificate).ConfigureAwait(false);
            await this.SignIn(inn, certificate).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes the pair from all three dictionaries, and Dictionary.Remove ignores missing
        /// keys. HttpCallService calls this on a 401 response.
        /// </summary>
        public void DropTokenCache(string inn, CertificateConfigModel certificate)
        {
            this.AuthorizationToken.Remove((inn, certificate));
            this.AuthenticationToken.Remove((inn, certificate));
            this.cachedTokenDateTime.Remove((inn, certificate));
        }

        private async Task Authorize(
            string inn,
            CertificateConfigModel certificate)
        {
            if (IsCachedTokenValid(inn, certificate))
            {
                return;
            }
            log.Value.Info($"Before get AuthorizationToken: Inn = [{inn}], Certificate = [{certificate.Name}].");
            // Response content is logged for this call (last argument true), unlike the sign-in
            // response below, which carries the bearer token.
            this.AuthorizationToken[(inn, certificate)] = await serviceFactory.HttpCallService.GetAsync<AuthorizationToken>("auth/key", BaseAddress.V3, inn, certificate, true).ConfigureAwait(false);
            log.Value.Info($"Got AuthorizationToken: Inn = [{inn}], Certificate = [{certificate.Name}].");
        }

        private async Task SignIn(
            string inn,
            CertificateConfigModel certificate)
        {
            if (AuthorizationToken == null)
            {
                throw new Exception("AuthorizationToken is null");
            }
            if (IsCachedTokenValid(inn, certificate))
            {
                return;
            }

            // Builds the sign-in body from the stored challenge: the same uuid, Data replaced by
            // the certificate signature of the challenge data, plus the inn.
            var authenticationToken = new AuthorizationToken
            {
                UuId = AuthorizationToken[(inn, certificate)].UuId,
                Data = Signer.GetSignedString(AuthorizationToken[(inn, certificate)].Data, certificate, false),
                Inn = inn
            };
            log.Value.Info($"Before get AuthenticationToken: UUID = [{authenticationToken.UuId}], Inn = [{inn}], Data (beforeSign) = {AuthorizationToken[(inn, certificate)].Data}.");
            this.AuthenticationToken[(inn, certificate)] = await serviceFactory.HttpCallService.PostAsync<AuthenticationToken, AuthorizationToken>(authenticationToken, "auth/simpleSignIn", BaseAddress.V3, inn, certificate, false).ConfigureAwait(false);
            log.Value.Info($"Got AuthenticationToken: UUID = [{authenticationToken.UuId}], Inn = [{inn}], Data (beforeSign) = {AuthorizationToken[(inn, certificate)].Data}.");
            // The time is stamped only after the POST returns, so a failed sign-in leaves the pair
            // uncached and the next LogIn starts over from auth/key.
            cachedTokenDateTime[(inn, certificate)] = DateTime.Now;
        }

        /// <summary>
        /// True when a sign-in time exists and lies within ten hours of now, counted in either
        /// direction because Duration makes the difference absolute. Example: after a sign-in at
        /// 09:00, a check at 18:59 returns true and a check at 19:01 returns false.
        /// </summary>
        private bool IsCachedTokenValid(string inn, CertificateConfigModel certificate)
        {
            if (this.cachedTokenDateTime.ContainsKey((inn, certificate)))
            {
                if (this.cachedTokenDateTime[(inn, certificate)].HasValue)
                {
                    return DateTime.Now.Subtract(this.cachedTokenDateTime[(inn, certificate)].Value).Duration() <=
                    TimeSpan.FromHours(TokenLifetimeInHours).Duration();
                }
            }
            return false;
        }
    }
}
