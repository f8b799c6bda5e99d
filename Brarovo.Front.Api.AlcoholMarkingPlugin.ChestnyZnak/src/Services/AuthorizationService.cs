/*
 * Obtains and caches Chestny znak tokens for each pair of INN and certificate. LogIn runs
 * Authorize and then SignIn. Authorize fetches a challenge from auth/key into the authorization
 * cache. SignIn signs the challenge Data with the certificate, posts it to auth/simpleSignIn, and
 * stores the returned authentication token with the time it was cached. While that time is under
 * ten hours old both steps are skipped, and GetAuthenticationToken just reads the stored token; a
 * failed step marks the pair in failedAuthorizations, which silences step logging until
 * MarkTokenAccepted clears the mark, and DropTokenCache empties all three caches and sets the
 * mark.
 */
namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Services
{
    #region referenced namespaces

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Core.Exceptions;
    using Core.LocalConfigs;
    using Dependencies;
    using Helpers;
    using Interfaces;
    using Model;
    using Brarovo.Front.Api.AlcoholMarkingPlugin.Localization;
    using AuthorizationToken = Model.AuthorizationToken;

    #endregion

    internal sealed class AuthorizationService : IAuthorizationService
    {
        private readonly IServiceFactory serviceFactory;
        private readonly IAuthorizationServiceDependencies deps;

        /// <summary>
        /// Hours a completed sign-in stays reusable, as checked by IsCachedTokenValid.
        /// </summary>
        private const int TokenLifetimeInHours = 10;

        /// <summary>
        /// Time of the last completed sign-in per pair, set by SignIn or SetAuthorizationCache; a
        /// missing or null entry counts as no valid cache.
        /// </summary>
        private Dictionary<(string Inn, CertificateConfigModel Certificate), DateTime?> cachedTokenDateTime =
            new Dictionary<(string Inn, CertificateConfigModel Certificate), DateTime?>();

        /// <summary>
        /// Challenge returned by auth/key per pair; SignIn reads its UuId and Data.
        /// </summary>
        private
            Dictionary<(string Inn, CertificateConfigModel Certificate), AuthorizationToken> AuthorizationToken { get; } =
            new Dictionary<(string Inn, CertificateConfigModel Certificate), AuthorizationToken>();

        public Model.AuthenticationToken GetAuthenticationToken(string inn, CertificateConfigModel certificate)
        {
            // Returns null when the pair has no stored token, for example before the first LogIn
            // or after DropTokenCache.
            return !AuthenticationToken.ContainsKey((inn, certificate)) ? null : AuthenticationToken[(inn, certificate)];
        }

        /// <summary>
        /// Keys are value tuples, so a lookup matches only when the INN string and the certificate
        /// compare equal through the certificate type's own Equals.
        /// </summary>
        private Dictionary<(string Inn, CertificateConfigModel Certificate), Model.AuthenticationToken> AuthenticationToken { get; } =
            new Dictionary<(string Inn, CertificateConfigModel Certificate), Model.AuthenticationToken>();

        /// <summary>
        /// Only the presence of a key matters; the bool value is never read.
        /// </summary>
        private readonly ConcurrentDictionary<(string Inn, CertificateConfigModel Certificate), bool> failedAuthorizations =
            new ConcurrentDictionary<(string Inn, CertificateConfigModel Certificate), bool>();

        public AuthorizationService(IServiceFactory serviceFactory, IAuthorizationServiceDependencies deps)
        {
            this.serviceFactory = serviceFactory;
            this.deps = deps;
        }

        public async Task LogIn(string inn, CertificateConfigModel certificate)
        {
            // The order matters because SignIn reads the challenge that Authorize stores, and if
            // Authorize throws, SignIn is not reached.
            await Authorize(inn, certificate).ConfigureAwait(false);
            await SignIn(inn, certificate).ConfigureAwait(false);
        }

        public void DropTokenCache(string inn, CertificateConfigModel certificate)
        {
            AuthorizationToken.Remove((inn, certificate));
            AuthenticationToken.Remove((inn, certificate));
            // With the time removed, the next LogIn requests both tokens again.
            cachedTokenDateTime.Remove((inn, certificate));

            failedAuthorizations[(inn, certificate)] = true; // Если запросили исключительно сброс кэша,
                                                             // то можно предположить, что произошла проблема с авторизацией
                                                             // и после этого нужно снова выводить записывать её наличие в лог
        }

        public void MarkTokenAccepted(string inn, CertificateConfigModel certificate)
        {
            if (failedAuthorizations.TryRemove((inn, certificate), out var _)) // Если это устанавливали ранее,
                                                                               // то это признак проблем с авторизацией.
            {
                // TryRemove succeeds for only one caller, so each recovery is logged once.
                deps.Log.Value.Info($"Authorization in Chestny znak restored after error: Inn = [{inn}], Certificate = [{certificate?.Name}].");
            }
        }

        internal bool IsAuthorizationFailed(string inn, CertificateConfigModel certificate)
        {
            return failedAuthorizations.ContainsKey((inn, certificate));
        }

        internal void SetAuthenticationToken(string inn, CertificateConfigModel certificate,
            Model.AuthenticationToken token)
        {
            AuthenticationToken[(inn, certificate)] = token;
        }

        /// <summary>
        /// Seeds the challenge and the time but not the authentication token, so a LogIn within ten
        /// hours of cachedAt makes no requests.
        /// </summary>
        internal void SetAuthorizationCache(string inn, CertificateConfigModel certificate, AuthorizationToken token,
            DateTime cachedAt)
        {
            AuthorizationToken[(inn, certificate)] = token;
            cachedTokenDateTime[(inn, certificate)] = cachedAt;
        }

        private async Task Authorize(string inn, CertificateConfigModel certificate)
        {
            // A sign-in finished within the last ten hours makes the new challenge unnecessary.
            if (IsCachedTokenValid(inn, certificate)) return;

            // Once a pair is marked failed, its retries run without these log lines until
            // MarkTokenAccepted clears the mark.
            var isLogged = !IsAuthorizationFailed(inn, certificate);
            if (isLogged)
            {
                deps.Log.Value.Info($"Before get AuthorizationToken: Inn = [{inn}], Certificate = [{certificate.Name}].");
            }

            try
            {
                AuthorizationToken[(inn, certificate)] = await serviceFactory.HttpCallService.GetAsync<AuthorizationToken>(
                    "auth/key", Model.Enums.BaseAddress.V3, inn, certificate, false).ConfigureAwait(false);
            }
            catch
            {
                // The pair is marked before rethrowing, and the caller still receives the original
                // exception.
                failedAuthorizations[(inn, certificate)] = true;
                throw;
            }

            if (isLogged)
            {
                deps.Log.Value.Info($"Got AuthorizationToken: Inn = [{inn}], Certificate = [{certificate.Name}].");
            }
        }

        private async Task SignIn(string inn, CertificateConfigModel certificate)
        {
            if (AuthorizationToken == null)
                throw new Exception("AuthorizationToken is null");

            if (IsCachedTokenValid(inn, certificate)) return;

            var isLogged = !IsAuthorizationFailed(inn, certificate);

            try
            {
                // The request reuses the AuthorizationToken type: UuId comes from the challenge
                // and Data is replaced by its signature. If no challenge is stored, the indexer
                // throws KeyNotFoundException inside the try, which also marks the pair failed.
                var authenticationToken = new AuthorizationToken
                {
                    UuId = AuthorizationToken[(inn, certificate)].UuId,
                    Data = Signer.GetSignedString(AuthorizationToken[(inn, certificate)].Data, certificate, false),
                    Inn = inn
                };

                if (isLogged)
                {
                    deps.Log.Value.Info(
                        $"Before get AuthenticationToken: UUID = [{authenticationToken.UuId}], Inn = [{inn}], Data (beforeSign) = {AuthorizationToken[(inn, certificate)].Data}.");
                }


                AuthenticationToken[(inn, certificate)] =
                    await serviceFactory.HttpCallService
                        .PostAsync<Model.AuthenticationToken, AuthorizationToken>
                        (authenticationToken, "auth/simpleSignIn", Model.Enums.BaseAddress.V3, inn, certificate, false).ConfigureAwait(false);

                if (isLogged)
                {
                    deps.Log.Value.Info(
                        $"Got AuthenticationToken: UUID = [{authenticationToken.UuId}], Inn = [{inn}], Data (beforeSign) = {AuthorizationToken[(inn, certificate)].Data}.");
                }
            }
            catch
            {
                failedAuthorizations[(inn, certificate)] = true;
                throw;
            }

            // The timestamp is written only after the post succeeds, so a failed sign-in leaves
            // the cache invalid and the next LogIn repeats both steps.
            cachedTokenDateTime[(inn, certificate)] = DateTime.Now;
        }

        private bool IsCachedTokenValid(string inn, CertificateConfigModel certificate)
        {
            // The absolute difference is compared, so a sign-in at 09:00 is still valid at 18:30
            // (9.5 hours) but not at 19:01. A cached time later than now also counts while it is
            // within ten hours.
            return cachedTokenDateTime.ContainsKey((inn, certificate))
                   && cachedTokenDateTime[(inn, certificate)] != null
                   && DateTime.Now.Subtract(cachedTokenDateTime[(inn, certificate)].Value).Duration() <=
                   TimeSpan.FromHours(TokenLifetimeInHours).Duration();
        }
    }
}
