/*
 * Implements the OidcClient IBrowser interface with a WPF window that hosts a WebBrowser control.
 * The window opens at StartUrl and watches each navigation. When a navigation reaches EndUrl, that
 * navigation is cancelled and its full URI is returned as a successful response. Closing the
 * window first, or cancelling the token, returns a user-cancel result.
 */
using BrineRa.MaintenancePro.ProcedureEditor.Models;
using IdentityModel.OidcClient.Browser;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BrineRa.MaintenancePro.ProcedureEditor.Controls
{
    public class WpfEmbeddedBrowser : IBrowser
    {
        /// <summary>
        /// Stored so that BrowserIsNavigatingToRedirectUri can read EndUrl from inside the
        /// Navigating handler.
        /// </summary>
        private BrowserOptions _options;

        public WpfEmbeddedBrowser()
        {
        }

        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken)
        {
            _options = options;
            // With a hidden display mode the window still exists, so silent sign-in can run
            // without being seen. Show is used instead of ShowDialog so that the method can await
            // the result.
            Window window = new Window()
            {
                Width = 800,
                Height = 740,
                Title = Workspace.This.AssemblyProduct,
                Visibility = (options.DisplayMode == DisplayMode.Visible) ? Visibility.Visible : Visibility.Hidden,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow,
            };
            WebBrowser webBrowser = new WebBrowser();
            SemaphoreSlim signal = new SemaphoreSlim(0, 1);
            // Starts as UserCancel, so any way of closing the window without reaching the redirect
            // reports a cancel.
            BrowserResult result = new BrowserResult
            {
                ResultType = BrowserResultType.UserCancel
            };
            webBrowser.Navigating += delegate (object s, NavigatingCancelEventArgs e)
            {
                // Matching is a plain prefix test on the absolute URI, so EndUrl followed by any
                // query string or fragment counts as the redirect.
                if (BrowserIsNavigatingToRedirectUri(e.Uri))
                {
                    // Cancelling stops the control from loading the redirect target; only its URI
                    // is needed.
                    e.Cancel = true;
                    result = new BrowserResult
                    {
                        ResultType = BrowserResultType.Success,
                        Response = e.Uri.AbsoluteUri
                    };
                    signal.Release();
                    window.Close();
                }
            };
            window.Closing += delegate (object s, System.ComponentModel.CancelEventArgs e)
            {
                signal.Release();
            };
            window.Content = webBrowser;
            window.Show();
            webBrowser.Source = new Uri(_options.StartUrl);
            // Resumes on the first Release, which comes either from the redirect or from the
            // window closing. Cancelling the token closes the window, which reports a cancel.
            using (cancellationToken.Register(() => window.Dispatcher.BeginInvoke(new Action(window.Close))))
            {
                await signal.WaitAsync();
            }
            return result;
        }
        private bool BrowserIsNavigatingToRedirectUri(Uri uri)
        {
            return uri.AbsoluteUri.StartsWith(_options.EndUrl);
        }
    }
}
