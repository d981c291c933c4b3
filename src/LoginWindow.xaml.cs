/*
 * Collects a user name and password, posts them as a URL-encoded form to the login endpoint and
 * parses the JSON reply. On status "ok" it saves the returned user_id in the application settings,
 * where PlayerPanel later reads it, and closes the window; otherwise it shows the server's message
 * or a fallback text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace WpfApp1
{
    public partial class LoginWindow : Window
    {
        private const string LoginUrl = "https://site.example/api/login.php";

        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };

        public LoginWindow()
        {
            InitializeComponent();
        }

        private async void BtnEntrar_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only user names are rejected, but the password is only checked for
            // emptiness because it is sent untrimmed.
            if (string.IsNullOrWhiteSpace(TxtUsuario.Text) || string.IsNullOrEmpty(TxtSenha.Password))
            {
                MsgText.Text = "Preencha usuário e senha.";
                return;
            }

            // Disabling the button stops a second click from starting a parallel request; the
            // finally block re-enables it on every path.
            BtnEntrar.IsEnabled = false;
            try
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["usuario"] = TxtUsuario.Text.Trim(),
                    ["senha"] = TxtSenha.Password
                });
                var resp = await _http.PostAsync(LoginUrl, form);
                // A body that is not JSON throws here and reaches the catch; the HTTP status code
                // is never checked.
                var json = JObject.Parse(await resp.Content.ReadAsStringAsync());

                if ((string)json["status"] == "ok")
                {
                    Properties.Settings.Default.UserId = (string)json["user_id"];
                    Properties.Settings.Default.Save();
                    Close();
                    return;
                }
                // When the reply has no message key, the cast yields null and the generic
                // invalid-credentials text is shown.
                MsgText.Text = (string)json["message"] ?? "Usuário ou senha inválidos.";
            }
            catch (Exception ex)
            {
                MsgText.Text = "Não foi possível conectar: " + ex.Message;
            }
            finally
            {
                BtnEntrar.IsEnabled = true;
            }
        }
    }
}
