/*
 * Signs the user in through OpenID Connect against an authority read from settings, where a
 * non-empty override URL wins over the default. LoginAsync first tries the stored refresh token;
 * if none is stored it shows the login window and, once the dialog returns true, runs again. A
 * successful refresh is kept only after a HEAD request confirms the access token's permissions,
 * and then the discovery document is fetched into OpenIdConfiguration. The access token lives only
 * in memory, while refresh and ID tokens are saved to settings encrypted with Windows DPAPI for
 * the current user. Every failure path ends in a message box chosen by alert id.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using BrineRa.MaintenancePro.ProcedureEditor.Controls;
using BrineRa.MaintenancePro.ProcedureEditor.Login;
using BrineRa.MaintenancePro.ProcedureEditor.Properties;
using Newtonsoft.Json;

namespace BrineRa.MaintenancePro.ProcedureEditor.Models
{
    public class LoginModel
    {
        /// <summary>
        /// These ids only select a message in ShowAlert, so each must stay distinct from the
        /// others.
        /// </summary>
        private const int AlertIdLoginError = 1;
        private const int AlertIdLoginPermissionsError = 2;
        private const int AlertIdLoginGetPermissionsError = 3;
        private const int AlertIdLoggedOut = 4;
        private const int AlertIdHttpRequestError = 5;
        private const int AlertIdInvalidAuthority = 6;

        private readonly LoginWindow _window;
        private OidcClient _oidcClient;
        /// <summary>
        /// Remembers the authority the cached client was built for, so a changed setting can be
        /// detected on the next read.
        /// </summary>
        private string _previousAuthority;

        public LoginModel()
        {
            _window = new LoginWindow(this);
        }

        public string AccessToken { get; private set; }

        public string Authority
        {
            get
            {
                if (!string.IsNullOrEmpty(Settings.Default.OverriddenURL))
                {
                    return Settings.Default.OverriddenURL;
                }
                else
                {
                    return Settings.Default.DefaultURL;
                }
            }
        }

        public OidcClient OidcClient
        {
            get
            {
                // A new client is built on first use and after the override or default URL
                // changes; otherwise the cached client is reused.
                if (_oidcClient == null || Authority != _previousAuthority)
                {
                    _previousAuthority = Authority;
                    _oidcClient = new OidcClient(_oidcOptions);
                }
                // The authority is written back on every read, so the client always points at the
                // current setting even when it is reused.
                _oidcClient.Options.Authority = Authority;

                return _oidcClient;
            }
            private set
            {
                _oidcClient = value;
            }
        }

        public OpenIdConfiguration OpenIdConfiguration { get; private set; }

        private OidcClientOptions _oidcOptions
        {
            get
            {
                // Each read builds fresh options, including a new embedded browser. Issuer-name
                // checks are turned off when the authority's host is an IP literal, and endpoint
                // validation is always off.
                return new OidcClientOptions()
                {
                    Authority = Authority,
                    ClientId = Settings.Default.ClientId,
                    Scope = "openid profile offline_access https://auth.editor.example/auth/workflow.read https://auth.editor.example/auth/workflow.create https://auth.editor.example/auth/workflow.modify",
                    RedirectUri = "http://127.0.0.1/auth-callback",
                    PostLogoutRedirectUri = "http://127.0.0.1/editor-login",
                    Browser = new WpfEmbeddedBrowser(),
                    Policy = new Policy()
                    {
                        Discovery = new DiscoveryPolicy()
                        {
                            ValidateEndpoints = false,
                            ValidateIssuerName = !IsAuthorityAnIpAddress(Authority)
                        }
                    }
                };
            }
        }

        public void SaveLoginResult(LoginResult loginResult)
        {
            SaveToken(loginResult.AccessToken, loginResult.RefreshToken, loginResult.IdentityToken);
        }

        public void SaveRefreshTokenResult(IdentityModel.OidcClient.Results.RefreshTokenResult refreshTokenResult)
        {
            SaveToken(refreshTokenResult.AccessToken, refreshTokenResult.RefreshToken, refreshTokenResult.IdentityToken);
        }

        public async Task LoginAsync(CancellationToken cancellationToken)
        {
            // An empty or null stored token skips the refresh and goes to the login window
            // instead.
            if (!string.IsNullOrEmpty(Settings.Default.RefreshToken))
            {
                var refreshToken = GetRefreshToken();
                // The stored value is Base64 DPAPI data, so it must be decrypted before it is
                // sent.
                var refreshTokenResult = await OidcClient.RefreshTokenAsync(refreshToken, null, cancellationToken: cancellationToken);

                // On a refresh error the stored tokens are cleared, so the next attempt goes
                // through the login window instead of the same refresh.
                if (!refreshTokenResult.IsError)
                {
                    // we verify if the user has valid permissions. If not, we log out.
                    if (!await VerifyPermissionsAsync(refreshTokenResult.AccessToken, cancellationToken))
                    {
                        // Refused permissions clear the stored tokens without a logged-out
                        // message, so the next call shows the login window again.
                        ShowAlert(AlertIdLoginPermissionsError);
                        Logout(silentLogout: true);
                        return;
                    }
                    // Tokens are stored only after the permission check succeeds, so a refresh
                    // that is refused never replaces the saved tokens.
                    SaveRefreshTokenResult(refreshTokenResult);
                    // This may be null if discovery fails; that failure has already been reported
                    // by an alert.
                    OpenIdConfiguration = await GetOpenIdConfigurationAsync(cancellationToken);
                }
                else
                {
                    ShowAlert(AlertIdLoginError, refreshTokenResult.Error);
                    Logout(silentLogout: true);
                }
            }
            else
            {
                // The window binds to this model, which passes it the same settings and client.
                _window.DataContext = this;
                try
                {
                    // On true the method calls itself. It takes the refresh path only if a refresh
                    // token was stored while the window was open; otherwise the window opens
                    // again.
                    if (_window.ShowDialog() == true)
                    {
                        await LoginAsync(cancellationToken);
                    }
                }
                catch
                {
                    // Any exception from the dialog or from the nested login, not just a bad URL,
                    // ends up in this one alert.
                    ShowAlert(AlertIdInvalidAuthority);
                }
            }
        }

        public void ResetAuthority()
        {
            // Once the override is cleared, Authority falls back to the default URL and the next
            // OidcClient read rebuilds the client.
            Settings.Default.OverriddenURL = null;
            Settings.Default.Save();
        }

        public void SetAuthorityOverride(string authority)
        {
            Settings.Default.OverriddenURL = authority;
            Settings.Default.Save();
        }

        public void Logout(bool silentLogout)
        {
            // The embedded browser session is ended together with the tokens, so the next sign-in
            // does not silently reuse it.
            WebBrowserHelper.EndBrowserSession();
            AccessToken = null;
            Settings.Default.RefreshToken = null;
            Settings.Default.IdToken = null;
            Settings.Default.Save();
            if (!silentLogout)
            {
                ShowAlert(AlertIdLoggedOut);
            }
        }

        public void ShowHttpRequestErrorAlert(string reason)
        {
            ShowAlert(AlertIdHttpRequestError, reason);
        }

        private string GetRefreshToken()
        {
            return Unprotect(Settings.Default.RefreshToken);
        }

        private string GetIdToken()
        {
            return Unprotect(Settings.Default.IdToken);
        }

        /// <summary>
        /// A refresh may come back without a new refresh or ID token; the stored one is then kept,
        /// since Protect throws on a null token.
        /// </summary>
        private void SaveToken(string accessToken, string refreshToken, string idToken)
        {
            AccessToken = accessToken;

            try
            {
                if (refreshToken != null) Settings.Default.RefreshToken = Protect(refreshToken);
                if (idToken != null) Settings.Default.IdToken = Protect(idToken);
            }
            finally
            {
                // The save runs even if protecting the ID token throws, so a refresh token already
                // written to settings is still persisted.
                Settings.Default.Save();
            }
        }

        private void ShowAlert(int alertId, string reason = null)
        {
            // An id with no matching case shows nothing. A null reason leaves the text after the
            // line breaks empty.
            switch (alertId)
            {
                case AlertIdLoginError:
                    MessageBox.Show("Unable to login due to the following:\n\n" + reason, "Login Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdLoginPermissionsError:
                    MessageBox.Show("You do not have the required permissions to publish workflows. Please contact the administrator.", "Login Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case AlertIdLoginGetPermissionsError:
                    MessageBox.Show("Unable to get your user's permissions. Error:\n\n" + reason, "Login Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;                
                case AlertIdLoggedOut:
                    MessageBox.Show("You have logged-out successfully.", "Logged-out Successfully", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case AlertIdHttpRequestError:
                    MessageBox.Show("An error occurred while logging-in:\n\n" + reason, "Login Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case AlertIdInvalidAuthority:
                    MessageBox.Show("Unable to load the sign-in page. Please check your connection and sign-in URL before trying again.", "Sign-in URL Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }

        private async Task<bool> VerifyPermissionsAsync(string accessToken, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient() { BaseAddress = new Uri(Authority) })
            {
                var uri = new Uri(client.BaseAddress, "api/user/check?permission=owner&permission=admin&permission=editor");

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                try
                {
                    var response = await client.SendAsync(new HttpRequestMessage()
                    {
                        Method = HttpMethod.Head,
                        RequestUri = uri
                    }, cancellationToken);

                    // Only 5xx replies raise an alert here, with the response body as the reason.
                    // A 4xx reply just makes the method return false, and the caller shows the
                    // permissions alert.
                    if (response.StatusCode >= HttpStatusCode.InternalServerError)
                    {
                        ShowAlert(AlertIdLoginGetPermissionsError, await response.Content.ReadAsStringAsync());
                    }
                    // Only 2xx counts as permitted. A cancelled request throws rather than
                    // returning false, since it is not an HttpRequestException.
                    return response.IsSuccessStatusCode;
                }
                catch (HttpRequestException ex)
                {
                    ShowAlert(AlertIdHttpRequestError, ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// The string is encoded as UTF-16 bytes, encrypted with DPAPI for the current Windows
        /// user, and then Base64-encoded so it fits in a string setting.
        /// </summary>
        private string Protect(string clearValue)
        {
            var clearBytes = System.Text.Encoding.Unicode.GetBytes(clearValue);
            var encryptedData = System.Security.Cryptography.ProtectedData.Protect(clearBytes, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// This reverses Protect step by step. It throws on null or non-Base64 input, and also on
        /// data encrypted by a different user account.
        /// </summary>
        private string Unprotect(string protectedValue)
        {
            var encryptedData = Convert.FromBase64String(protectedValue);
            var clearBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptedData, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return new string(System.Text.Encoding.Unicode.GetChars(clearBytes));
        }

        private async Task<OpenIdConfiguration> GetOpenIdConfigurationAsync(CancellationToken cancellationToken)
        {
            using (var client = new HttpClient() { BaseAddress = new Uri(Authority) })
            {
                var uri = new Uri(client.BaseAddress, ".well-known/openid-configuration");

                try
                {
                    var response = await client.GetAsync(uri, cancellationToken);

                    // A failed status is reported by its enum name, and null is returned, which
                    // the caller stores in OpenIdConfiguration.
                    if (!response.IsSuccessStatusCode)
                    {
                        ShowAlert(AlertIdLoginGetPermissionsError, response.StatusCode.ToString());
                        return null;
                    }

                    return JsonConvert.DeserializeObject<OpenIdConfiguration>(await response.Content.ReadAsStringAsync());
                }
                catch (HttpRequestException ex)
                {
                    ShowHttpRequestErrorAlert(ex.Message);
                    return null;
                }
            }
        }

        private bool IsAuthorityAnIpAddress(string authority)
        {
            // True only when the host part of the URL is an IPv4 or IPv6 literal, not a name. A
            // string that is not an absolute URI throws here, and that also breaks building the
            // options.
            return System.Net.IPAddress.TryParse(new Uri(authority).Host, out var _);
        }
    }
}
