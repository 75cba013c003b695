using BrineRa.MaintenancePro.ProcedureEditor.Models;
using System;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace BrineRa.MaintenancePro.ProcedureEditor.Login
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private readonly LoginModel _model;
        private Exception _signInException;

        /// <summary>
        /// LoginModel makes this window in its own constructor, also for a logout, which can come
        /// when the main window is already closed and so cannot own it.
        /// </summary>
        public LoginWindow(LoginModel model)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (System.Windows.Application.Current.MainWindow?.IsVisible == true)
            {
                Owner = System.Windows.Application.Current.MainWindow;
            }

            _model = model;

            InitializeComponent();
        }

        /// <summary>
        /// An exception of the sign-in closes the window and is thrown again here, so the catch
        /// around ShowDialog in LoginModel reports it as a sign-in URL error.
        /// </summary>
        public new bool? ShowDialog()
        {
            _signInException = null;
            var result = base.ShowDialog();
            if (_signInException != null)
            {
                ExceptionDispatchInfo.Capture(_signInException).Throw();
            }
            return result;
        }

        /// <summary>
        /// A changed address becomes the override before signing in. A failed sign-in shows its
        /// error and keeps the window open.
        /// </summary>
        private async void ButtonSignIn_Click(object sender, RoutedEventArgs e)
        {
            TextBlockError.Text = string.Empty;
            PanelLogin.IsEnabled = false;
            try
            {
                if (TextBoxAuthority.Text != _model.Authority)
                {
                    _model.SetAuthorityOverride(TextBoxAuthority.Text);
                }

                var loginResult = await _model.OidcClient.LoginAsync();

                // Closing the window while the browser is open abandons the sign-in.
                if (!IsVisible)
                {
                    return;
                }

                if (loginResult.IsError)
                {
                    TextBlockError.Text = loginResult.Error;
                    PanelLogin.IsEnabled = true;
                    return;
                }

                _model.SaveLoginResult(loginResult);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                _signInException = ex;
                if (IsVisible)
                {
                    Close();
                }
            }
        }

        private void ButtonReset_Click(object sender, RoutedEventArgs e)
        {
            _model.ResetAuthority();
            TextBoxAuthority.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateTarget();
        }
    }
}
