/*
 * When the window loads, it requests the characters for the UserId saved at login, deserializes
 * the reply into ApiResponse and binds the personagens list to ListPersonagens. The message text
 * stays visible only when the result is empty or the load fails.
 */
using System;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json;
using WpfApp1.Models;

namespace WpfApp1
{
    public partial class PlayerPanel : Window
    {
        private const string PersonagensUrl = "https://site.example/api/personagens.php?user_id=";

        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };

        public PlayerPanel()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The id is escaped because it is appended directly to the query string; a null
                // UserId makes EscapeDataString throw, which the catch turns into the load-failure
                // message.
                var json = await _http.GetStringAsync(PersonagensUrl + Uri.EscapeDataString(Properties.Settings.Default.UserId));
                var resp = JsonConvert.DeserializeObject<ApiResponse>(json);

                // A null reply, a status other than "ok", or a missing or empty list all end in
                // the same not-found message.
                if (resp?.status != "ok" || resp.personagens == null || resp.personagens.Count == 0)
                {
                    MsgText.Text = "Nenhum personagem encontrado.";
                    return;
                }
                MsgText.Visibility = Visibility.Collapsed;
                ListPersonagens.ItemsSource = resp.personagens;
            }
            catch (Exception)
            {
                MsgText.Text = "Não foi possível carregar os personagens.";
            }
        }

        private void BtnFechar_Click(object sender, RoutedEventArgs e) => Close();
    }
}
