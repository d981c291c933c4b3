/*
 * Runs a game launcher window that shows the locally applied version, fills a news list from a
 * JSON feed, opens external links, starts game executables and updates its own folder from a
 * release manifest. The manifest is plain text with one release per line, parsed by
 * ParseReleaseLine into Release objects and sorted by version. CheckForUpdatesAsync only compares
 * those releases with the version file and locks or unlocks the game cards. CheckAndUpdateAsync
 * downloads each newer release in ascending order, checks its SHA-256 when one is given, extracts
 * it over the base directory and writes the version file after each release. Both paths share
 * _http, _baseDir, the version file, the progress bar Pb and StatusText.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using WpfApp1.Services;

using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using System.Web.Script.Serialization;


namespace WpfApp1
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Both CheckForUpdatesAsync and CheckAndUpdateAsync download this text, and every line
        /// goes through ParseReleaseLine.
        /// </summary>
        private const string ManifestUrl = "https://updates.example/update/manifest.txt";
        /// <summary>
        /// Lives in _baseDir and holds one Version string. A missing or unparsable file reads as
        /// 0.0.0.0. CheckAndUpdateAsync rewrites it after each applied release, and
        /// BtnForcarUpdate_Click deletes it to force a full reinstall.
        /// </summary>
        private const string VersionFileName = "version.txt"; // guarda a versão aplicada localmente

        /// <summary>
        /// One parsed manifest line. Sha256 is an empty string when the line has no third field,
        /// and CheckAndUpdateAsync then skips the hash check for that release.
        /// </summary>
        private class Release
        {
            public Version Version;
            public string Url;
            public string Sha256;
        }
        /// <summary>
        /// TLS 1.2 is OR-ed into the enabled protocols before any request is sent. DataContext is
        /// the window itself so XAML bindings such as News resolve against these members.
        /// InitUiAsync is async void, so the constructor returns before the version file has been
        /// read.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            DataContext = this;
            InitUiAsync();
        }

        /// <summary>
        /// Reads and shows the local version first. It then starts the news load and the update
        /// check without awaiting them, so both run at once on the shared _http client and resume
        /// on the UI thread.
        /// </summary>
        private async void InitUiAsync()
        {
            var local = await GetLocalVersionAsync();
            CurrentVersionText.Text = $"Versão local: {local}";

            LoadNewsAsync();
            CheckForUpdatesAsync();
        }


        /// <summary>
        /// One client serves the news feed, the manifest and every release download. Each request
        /// is limited by the 12-second Timeout.
        /// </summary>
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };

        /// <summary>
        /// LoadNewsAsync expects this endpoint to return a JSON array of NewsItem objects.
        /// </summary>
        private const string FEED_URL = "https://news.example/api/news_list.php?limit=2";

        /// <summary>
        /// Bound from XAML through DataContext = this. LoadNewsAsync clears it and refills it on
        /// the UI thread, and the ObservableCollection notifies the bound list of each change.
        /// </summary>
        public ObservableCollection<NewsItem> News { get; } = new ObservableCollection<NewsItem>();

        /// <summary>
        /// Deserializes the feed with JavaScriptSerializer. A null result becomes an empty array,
        /// which clears the list and adds nothing. Every exception from the download, the parse or
        /// the normalisation is swallowed, so News keeps whatever it held when the failure
        /// happened.
        /// </summary>
        private async Task LoadNewsAsync()
        {
            try
            {
                var json = await _http.GetStringAsync(FEED_URL);
                var js = new System.Web.Script.Serialization.JavaScriptSerializer();
                var list = js.Deserialize<NewsItem[]>(json) ?? Array.Empty<NewsItem>();

                News.Clear();
                foreach (var n in list)
                {
                    // A default published_at, meaning the field was absent or could not be read,
                    // is replaced with the current local time.
                    if (n.published_at == default) n.published_at = DateTime.Now;
                    // Each text field is trimmed. A blank title gets a placeholder, a null summary
                    // becomes empty, and a blank image or url falls back to a fixed link, so the
                    // card template always has values to bind.
                    n.title = string.IsNullOrWhiteSpace(n.title) ? "(Sem título)" : n.title.Trim();
                    n.summary = (n.summary ?? "").Trim();
                    n.image = string.IsNullOrWhiteSpace(n.image) ? "https://i.imgur.com/tOHKlOW.png" : n.image.Trim();
                    n.url = string.IsNullOrWhiteSpace(n.url) ? "https://site.example" : n.url.Trim();
                    News.Add(n);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens a fixed page through shell execute so the default browser handles it. Any failure
        /// is shown in a plain message box.
        /// </summary>
        private void PatchNotes1_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://www.facebook.com/",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erro ao abrir: " + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as PatchNotes1_Click, with a different page.
        /// </summary>
        private void PatchNotes2_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://www.instagram.com/",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Erro ao abrir: " + ex.Message);
            }
        }
        /// <summary>
        /// The clicked card's DataContext is the NewsItem it displays, so one handler serves every
        /// card. A blank url does nothing, and errors from Process.Start are ignored.
        /// </summary>
        private void NewsCard_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender is System.Windows.FrameworkElement fe && fe.DataContext is NewsItem item)
            {
                if (!string.IsNullOrWhiteSpace(item.url))
                {
                    try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(item.url) { UseShellExecute = true }); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// DragMove needs the left button to be down, so the state check keeps it from being called
        /// in any other state.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// A non-empty saved UserId opens the player panel, otherwise the login window. Both are
        /// modal and block until they close.
        /// </summary>
        private void BtnUser_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(WpfApp1.Properties.Settings.Default.UserId))
            {
                var panel = new PlayerPanel();
                panel.ShowDialog();
            }
            else
            {
                var login = new LoginWindow();
                login.ShowDialog();
            }
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e) => this.WindowState = WindowState.Minimized;

        private void CloseBtn_Click(object sender, RoutedEventArgs e) => this.Close();

        /// <summary>
        /// The target URL comes from the button's Tag, so one handler serves several icon buttons.
        /// A Tag that is not a string, or is blank, is ignored, and launch errors are swallowed.
        /// </summary>
        private void IconBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && b.Tag is string url && !string.IsNullOrWhiteSpace(url))
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
                }
                catch {}
            }
        }

        /// <summary>
        /// Both game cards go through LaunchGame and differ only in the executable folder and the
        /// fixed argument string, which is passed verbatim.
        /// </summary>
        private void Card1_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchGame(
                relativeExePath: @"games\daybreak\oblivion\daybreak.bin",
                args: "203.0.113.17:18008 \"Oblivion\" 0.01"
            );
        }

        private void Card2_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LaunchGame(
                relativeExePath: @"games\daybreak\eternum\daybreak.bin",
                args: "203.0.113.10:18008 \"Eternum\" 1.51"
            );
        }

        /// <summary>
        /// Opens a fixed invite link. Unlike the other link handlers, an error appears in a titled
        /// message box with an error icon.
        /// </summary>
        private void Card3_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://discord.gg/example-invite",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    "Erro ao abrir o link: " + ex.Message,
                    "Launcher",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// Resolves the relative path against the application base directory. When the file is
        /// missing, the dialog's Retry choice calls this method again, so each retry nests one call
        /// deeper. Any other choice just returns.
        /// </summary>
        private void LaunchGame(string relativeExePath, string args = "")
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string exe = Path.Combine(baseDir, relativeExePath);

                if (!File.Exists(exe))
                {
                    if (WpfApp1.Services.DialogService.ShowMissingFile(this, exe) == Controls.ErrorDialog.DialogAction.Retry)
                        LaunchGame(relativeExePath, args);
                    return;
                }

                // UseShellExecute = false starts the file directly as a process instead of through
                // a file association. The working directory is the executable's own folder, so
                // relative paths inside the game resolve there. An exception, for example an
                // invalid image, is reported in a message box.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = exe,
                    Arguments = args,
                    WorkingDirectory = Path.GetDirectoryName(exe) ?? baseDir,
                    UseShellExecute = false
                });
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    "Falha ao abrir o jogo:\n" + ex.Message,
                    "Erro",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// The button stays disabled while the update runs. The finally block re-enables it and
        /// then starts CheckForUpdatesAsync without awaiting it, which sets the button text, the
        /// status and the card state again from the version file as it now stands.
        /// </summary>
        private async void BtnVerificar_Click(object sender, RoutedEventArgs e)
        {
            BtnVerificar.IsEnabled = false;
            try
            {
                await CheckAndUpdateAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Falha ao atualizar:\n{ex.Message}", "Atualizador", MessageBoxButton.OK, MessageBoxImage.Error);
                Status("Erro.");
            }
            finally
            {
                BtnVerificar.IsEnabled = true;
                CheckForUpdatesAsync();
            }
        }

        /// <summary>
        /// Both the version file and the extraction target, so an update writes straight into the
        /// launcher's own folder.
        /// </summary>
        private readonly string _baseDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A read-only check that downloads nothing but the manifest. With nothing pending, the bar
        /// fills, the button is disabled and restyled, and the cards are enabled. With a pending
        /// release, the bar resets, the cards are locked and a modal notice is shown. On any
        /// failure only the button text and status change, and the cards and bar keep their
        /// previous state.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            try
            {
                Status("Verificando atualizações...");
                string text = await _http.GetStringAsync(ManifestUrl);

                // Lines are split on CR or LF with empty entries dropped, then trimmed, parsed and
                // filtered. For example, "1.0.1|u2" and "1.0.0|u1|h" with a blank line between
                // them give two releases ordered 1.0.0, 1.0.1, while a line such as "beta|u3" is
                // dropped because "beta" is not a Version.
                var releases = text
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Trim())
                    .Select(ParseReleaseLine)
                    .Where(r => r != null)
                    .OrderBy(r => r.Version)
                    .ToList();

                var local = await GetLocalVersionAsync();

                var updates = releases.Where(r => r.Version > local).ToList();
                if (updates.Count == 0)
                {
                    Pb.Value = 100;

                    BtnVerificar.Content = "Launcher Atualizado";
                    BtnVerificar.IsEnabled = false;
                    BtnVerificar.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 33, 39)); 
                    BtnVerificar.Foreground = System.Windows.Media.Brushes.White;

                    Status("Todas atualizações instaladas com sucesso! ✔");
                    EnableGameCards(true);
                    return;
                }

                // The list is sorted ascending, so this equals the last entry. It is used only for
                // the message text.
                var latest = updates.Max(r => r.Version);
                Pb.Value = 0;

                BtnVerificar.Content = "Atualizar agora";

                Status($"⚠ Atualização pendente (v{latest}) — atualize para jogar!");
                EnableGameCards(false);

                // ShowDarkDialog is modal, so this method does not finish until the user presses
                // OK.
                ShowDarkDialog(
                    "ATUALIZAÇÃO NECESSÁRIA",
                    $"Uma nova versão (v{latest}) está disponível.\n\nMantenha sempre seu launcher atualizado para evitar Bugs e Erros.\nCaso de dúvidas, entre em contato conosco via Discord."
                );
            }
            catch (Exception)
            {
                BtnVerificar.Content = "Tentar novamente";
                Status("Não foi possível verificar atualizações.");
            }
        }

        /// <summary>
        /// true locks both updater buttons and the game cards and greys the main button. false
        /// unlocks them and restores the accent colour, which is parsed from a hex string by
        /// BrushConverter. CheckAndUpdateAsync calls this with false on every exit through its
        /// finally block.
        /// </summary>
        private void SetDownloadState(bool isDownloading)
        {
            EnableGameCards(!isDownloading);
            BtnVerificar.IsEnabled = !isDownloading;
            BtnForcarUpdate.IsEnabled = !isDownloading;

            if (isDownloading)
            {
                BtnVerificar.Content = "Baixando atualizações...";
                BtnVerificar.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(90, 90, 90));
                BtnVerificar.Foreground = System.Windows.Media.Brushes.LightGray;
            }
            else
            {
                BtnVerificar.Content = "Verificar & Atualizar";
                BtnVerificar.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#FF4655");
                BtnVerificar.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Returns true when everything is applied or nothing is pending, and false after it has
        /// shown its own error box. Each release gets an equal share, step = 100 / count: 5% before
        /// download, 75% spread across the download and 20% after extraction. With 4 releases, step
        /// is 25. Before the first download the bar is at 1.25, a download at p percent shows 1.25
        /// + p × 0.1875, and the bar ends at 20 after the download and 25 after extraction.
        /// </summary>
        private async Task<bool> CheckAndUpdateAsync()
        {
            SetDownloadState(true);
            try
            {
                Status("Baixando manifest...");
                string text = await _http.GetStringAsync(ManifestUrl);

                var releases = text
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Trim())
                    .Select(ParseReleaseLine)
                    .Where(r => r != null)
                    .OrderBy(r => r.Version)
                    .ToList();

                var local = await GetLocalVersionAsync();

                var updates = releases.Where(r => r.Version > local).ToList();
                if (updates.Count == 0)
                {
                    Pb.Value = 100;
                    Status("Todas atualizações instaladas com sucesso! ✔");
                    SetDownloadState(false);
                    return true;
                }

                double step = 100.0 / updates.Count;
                double overall = 0.0;

                for (int i = 0; i < updates.Count; i++)
                {
                    var rel = updates[i];

                    // Math.Min caps the running total at 100.
                    overall = Math.Min(100, overall + (step * 0.05));
                    Pb.Value = overall;

                    Status($"Baixando {rel.Version}...");
                    // The temp name comes from the version, for example upd_1.2.0.zip. A leftover
                    // file with the same name is replaced, because the download opens it with
                    // File.Create.
                    string tempZip = Path.Combine(Path.GetTempPath(), $"upd_{rel.Version}.zip");

                    // The Progress object is created on the UI thread, so its callback posts back
                    // there. It captures overall, which does not change until the download
                    // finishes, so the reported percentage is mapped onto this release's 75% band
                    // above that base.
                    var prog = new Progress<double>(p =>
                    {
                        Pb.Value = overall + ((p * step) * 0.75 / 100.0);
                    });

                    await DownloadFileWithProgressAsync(rel.Url, tempZip, prog);
                    overall += (step * 0.75);

                    // The hash is checked only when the manifest gave one. The comparison ignores
                    // case because ComputeSha256Async returns lowercase hex. A mismatch throws
                    // into the catch below, so this release is neither extracted nor recorded.
                    if (!string.IsNullOrWhiteSpace(rel.Sha256))
                    {
                        Status("Verificando integridade...");
                        var hash = await ComputeSha256Async(tempZip);
                        if (!hash.Equals(rel.Sha256, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidOperationException($"SHA256 inválido para {rel.Version}");
                    }

                    Status("Extraindo...");
                    // Extraction runs on the thread pool. Files in the base directory are replaced
                    // one entry at a time.
                    await ExtractZipOverwriteAsync(tempZip, _baseDir);

                    // The version file is written after each release rather than once at the end.
                    // If a later release fails, the file names the last one fully applied, and the
                    // next run resumes from the release after it.
                    File.WriteAllText(Path.Combine(_baseDir, VersionFileName), rel.Version.ToString());

                    overall += (step * 0.2);
                    Pb.Value = overall;

                    Status($"Aplicado {rel.Version}");
                    // Removing the temp file is best effort, and a failure to delete does not stop
                    // the loop.
                    try { File.Delete(tempZip); } catch { }
                }

                Pb.Value = 100;
                Status("Todas atualizações instaladas com sucesso! ✔");

                // The version is read back from the file, so the label shows what was actually
                // recorded.
                var updatedVersion = await GetLocalVersionAsync();
                CurrentVersionText.Text = $"Versão local: {updatedVersion}";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao atualizar:\n{ex.Message}", "Atualizador", MessageBoxButton.OK, MessageBoxImage.Error);
                Status("Erro durante atualização.");
                return false;
            }
            finally
            {
                SetDownloadState(false);
            }
            return true;
        }

        /// <summary>
        /// StatusText is a UI element, so callers invoke this from the UI thread.
        /// DownloadFileWithProgressAsync goes through Dispatcher.Invoke instead.
        /// </summary>
        private void Status(string msg)
        {
            StatusText.Text = msg;
        }

        /// <summary>
        /// The expected format is version|url with an optional third |sha256 field, each trimmed,
        /// and any fields after the third are ignored. For example, "1.2.0 | u | AB12" gives
        /// Version 1.2.0, Url "u" and Sha256 "AB12". Fewer than two fields or an unparsable version
        /// return null, and callers filter those lines out.
        /// </summary>
        private Release ParseReleaseLine(string line)
        {
            var parts = line.Split('|');
            if (parts.Length < 2) return null;
            if (!Version.TryParse(parts[0].Trim(), out var v)) return null;

            return new Release
            {
                Version = v,
                Url = parts[1].Trim(),
                Sha256 = parts.Length >= 3 ? parts[2].Trim() : ""
            };
        }

        private Task<Version> GetLocalVersionAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    string vpath = Path.Combine(_baseDir, VersionFileName);
                    if (!File.Exists(vpath)) return new Version(0, 0, 0, 0);
                    var raw = File.ReadAllText(vpath).Trim();
                    return Version.TryParse(raw, out var v) ? v : new Version(0, 0, 0, 0);
                }
                catch { return new Version(0, 0, 0, 0); }
            });
        }

        /// <summary>
        /// Dark-themed dialog with fade-in and fade-out animation.
        /// </summary>
        private void ShowDarkDialog(string title, string message)
        {
            // No chrome and a transparent window allow the rounded border, and WPF only accepts
            // AllowsTransparency together with WindowStyle.None. Opacity starts at 0, so nothing
            // is visible until the fade-in runs. Owner = this centres the dialog over the main
            // window.
            var dialog = new Window
            {
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = this,
                WindowStyle = WindowStyle.None,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(18, 20, 25)),
                AllowsTransparency = true,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Width = 460,
                MinWidth = 420,
                Opacity = 0
            };

            var border = new System.Windows.Controls.Border
            {
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 29, 33)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 70, 85)),
                BorderThickness = new Thickness(2),
                Margin = new Thickness(10),
                SnapsToDevicePixels = true
            };

            // Three auto-sized rows hold the title, the message and the OK button, and each row is
            // as tall as its content.
            var panel = new System.Windows.Controls.Grid
            {
                Margin = new Thickness(22)
            };

            panel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });

            var titleText = new System.Windows.Controls.TextBlock
            {
                Text = "⚠ " + title,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 196, 81)),
                FontSize = 19,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12),
                TextWrapping = TextWrapping.Wrap
            };

            var msgText = new System.Windows.Controls.TextBlock
            {
                Text = message,
                Foreground = Brushes.WhiteSmoke,
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16),
                MaxWidth = 400
            };

            var okBtn = new System.Windows.Controls.Button
            {
                Content = "OK",
                Width = 90,
                Height = 34,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 0, 0),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 70, 85)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Close is called from the animation's Completed handler, so the 150 ms fade to 0 is
            // visible before the window goes away and ShowDialog returns.
            okBtn.Click += (s, e) =>
            {
                // Fade out ao fechar
                var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
                fadeOut.Completed += (s2, e2) => dialog.Close();
                dialog.BeginAnimation(Window.OpacityProperty, fadeOut);
            };

            System.Windows.Controls.Grid.SetRow(titleText, 0);
            System.Windows.Controls.Grid.SetRow(msgText, 1);
            System.Windows.Controls.Grid.SetRow(okBtn, 2);

            panel.Children.Add(titleText);
            panel.Children.Add(msgText);
            panel.Children.Add(okBtn);

            border.Child = panel;
            dialog.Content = border;

            // Fade in ao abrir
            var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            };
            // Starting the fade on Loaded makes it run once the window exists, taking opacity from
            // 0 to 1 over 300 ms with an ease-out curve.
            dialog.Loaded += (s, e) => dialog.BeginAnimation(Window.OpacityProperty, fadeIn);
            // ShowDialog blocks the caller in a nested message loop until the fade-out handler
            // closes the window.
            dialog.ShowDialog();
        }

        /// <summary>
        /// Looks up the two card borders by name and skips any that are not found. A disabled card
        /// is dimmed to 40% opacity and, being disabled, receives no mouse input, so its click
        /// handler cannot start a game.
        /// </summary>
        private void EnableGameCards(bool enable)
        {
            var card1 = this.FindName("Card1Border") as System.Windows.Controls.Border;
            var card2 = this.FindName("Card2Border") as System.Windows.Controls.Border;
            if (card1 != null)
            {
                card1.IsEnabled = enable;
                card1.Opacity = enable ? 1.0 : 0.4;
            }
            if (card2 != null)
            {
                card2.IsEnabled = enable;
                card2.Opacity = enable ? 1.0 : 0.4;
            }
        }

        /// <summary>
        /// ResponseHeadersRead makes GetAsync return once the headers arrive, so the body is
        /// streamed to disk in 80 KB chunks instead of being buffered. A non-success status throws
        /// from EnsureSuccessStatusCode before the file is created. Percentages are reported only
        /// when Content-Length is known and positive.
        /// </summary>
        private async Task DownloadFileWithProgressAsync(string url, string destinationPath, IProgress<double> progress)
        {
            using (var resp = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                resp.EnsureSuccessStatusCode();
                var total = resp.Content.Headers.ContentLength;

                using (var input = await resp.Content.ReadAsStreamAsync())
                using (var output = File.Create(destinationPath))
                {
                    var buffer = new byte[81920];
                    long totalRead = 0;
                    int read;
                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    long lastBytes = 0;
                    double lastUpdate = 0;

                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read);
                        totalRead += read;

                        if (total.HasValue && total.Value > 0)
                        {
                            // Example: after 5,242,880 of 20,971,520 bytes the value is 25.0. It
                            // goes both to the caller's progress and to a direct bar animation.
                            double pct = totalRead * 100.0 / total.Value;
                            progress?.Report(pct);

                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // FillBehavior.Stop means that when this 200 ms animation ends,
                                // the bar falls back to its local value, which the caller's
                                // progress callback sets.
                                var anim = new DoubleAnimation(pct, TimeSpan.FromMilliseconds(200)) { FillBehavior = FillBehavior.Stop };
                                Pb.BeginAnimation(ProgressBar.ValueProperty, anim);
                            });
                        }

                        // Speed and ETA are recalculated at most every half second, using only the
                        // bytes read since the last recalculation.
                        var elapsed = sw.Elapsed.TotalSeconds;
                        if (elapsed - lastUpdate > 0.5)
                        {
                            // Example: 1,048,576 new bytes in 0.5 s gives 2048 KB/s, which is
                            // shown as 2.0 MB/s. With 10 MB left, the ETA is 10240 / 2048 = 5.0 s.
                            double speedKB = (totalRead - lastBytes) / 1024.0 / (elapsed - lastUpdate);
                            lastBytes = totalRead;
                            lastUpdate = elapsed;

                            string speedStr = speedKB > 1024 ? $"{speedKB / 1024:0.0} MB/s" : $"{speedKB:0.0} KB/s";

                            // Without a Content-Length the size shows a placeholder and the ETA
                            // stays empty.
                            string totalStr = total.HasValue ? $"{(total.Value / 1024.0 / 1024.0):0.0} MB" : "Tamanho desconhecido";
                            string readStr = $"{(totalRead / 1024.0 / 1024.0):0.0} MB";

                            string etaStr = "";
                            if (speedKB > 0 && total.HasValue)
                            {
                                double eta = (total.Value - totalRead) / 1024.0 / speedKB;
                                if (eta > 60) etaStr = $"{eta / 60:0.0} min restantes";
                                else etaStr = $"{eta:0.0} s restantes";
                            }

                            // The label uses the temp file name without .zip, for example
                            // upd_1.2.0.
                            string fileName = Path.GetFileNameWithoutExtension(destinationPath);
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                StatusText.Text = $"Baixando {fileName} ({readStr} de {totalStr} — {speedStr} — {etaStr})";
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hashes the whole file on the thread pool. Each byte becomes two lowercase hex digits,
        /// for example 0x0A becomes "0a", so the result is 64 characters.
        /// </summary>
        private Task<string> ComputeSha256Async(string filePath)
        {
            return Task.Run(() =>
            {
                using (var sha = SHA256.Create())
                using (var fs = File.OpenRead(filePath))
                {
                    var hash = sha.ComputeHash(fs);
                    var sb = new StringBuilder(hash.Length * 2);
                    foreach (var b in hash) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            });
        }

        /// <summary>
        /// The root is made absolute and given a trailing separator, so the prefix test cannot
        /// accept a sibling folder whose name merely starts with the root's name. An entry that
        /// resolves outside the root, for example through "..", throws and ends the extraction,
        /// leaving the entries already written in place.
        /// </summary>
        private Task ExtractZipOverwriteAsync(string zipPath, string targetDir)
        {
            return Task.Run(() =>
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;

                using (var archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var dest = Path.GetFullPath(Path.Combine(root, entry.FullName));
                        if (!dest.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                            throw new IOException($"Entrada fora da pasta de destino: {entry.FullName}");
                        var destDir = Path.GetDirectoryName(dest);
                        if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                            Directory.CreateDirectory(destDir);

                        // Entries with an empty Name are directories and only get their folder
                        // created. An existing file has its attributes reset to Normal, which
                        // clears read-only, and is deleted before the new copy is extracted.
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            if (File.Exists(dest))
                            {
                                File.SetAttributes(dest, FileAttributes.Normal);
                                File.Delete(dest);
                            }
                            entry.ExtractToFile(dest, overwrite: false);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Drag deltas from the thumb are ignored. Moving the window is handled by
        /// TitleBar_MouseLeftButtonDown.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // No-op
        }

        private async void BtnForcarUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ShowDarkConfirm("Reinstalar Atualizações", "Deseja realmente verificar e reinstalar todas as atualizações do launcher?")) return;

                string vpath = Path.Combine(_baseDir, VersionFileName);
                if (File.Exists(vpath))
                {
                    File.Delete(vpath);
                }

                CurrentVersionText.Text = "Versão local: 0.0.0.0";
                Status("Verificação completa iniciada...");
                if (await CheckAndUpdateAsync()) Status("Verificação concluída. Launcher reinstalado!");
                else await CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                ShowDarkDialog("Erro", "Falha ao forçar verificação:\n" + ex.Message);
                Status("Erro na verificação forçada.");
            }
        }

        /// <summary>
        /// Modern dark confirmation dialog
        /// </summary>
        private bool ShowDarkConfirm(string title, string message)
        {
            // The button handlers set this captured flag. ShowDialog blocks until the window
            // closes, so it is read only afterwards, and any close without SIM leaves it false.
            bool result = false;
            var dialog = new Window
            {
                Title = title,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ResizeMode = ResizeMode.NoResize,
                Owner = this,
                WindowStyle = WindowStyle.None,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(18, 20, 25)),
                AllowsTransparency = true,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Width = 460,
                MinWidth = 420,
                Opacity = 0
            };

            // Same structure and fade behaviour as ShowDarkDialog, except that the border uses the
            // title's yellow and the last row holds two buttons.
            var border = new System.Windows.Controls.Border
            {
                CornerRadius = new CornerRadius(12),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(26, 29, 33)),
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 196, 81)),
                BorderThickness = new Thickness(2),
                Margin = new Thickness(10),
                SnapsToDevicePixels = true
            };

            var panel = new System.Windows.Controls.Grid { Margin = new Thickness(22) };
            panel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });

            var titleText = new System.Windows.Controls.TextBlock
            {
                Text = "⚠ " + title,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(245, 196, 81)),
                FontSize = 19,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 12),
                TextWrapping = TextWrapping.Wrap
            };

            var msgText = new System.Windows.Controls.TextBlock
            {
                Text = message,
                Foreground = Brushes.WhiteSmoke,
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 16),
                MaxWidth = 400
            };

            var btnPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };

            var yesBtn = new System.Windows.Controls.Button
            {
                Content = "SIM",
                Width = 80,
                Height = 32,
                Margin = new Thickness(0, 0, 10, 0),
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 70, 85)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            var noBtn = new System.Windows.Controls.Button
            {
                Content = "NÃO",
                Width = 80,
                Height = 32,
                Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(60, 65, 75)),
                Foreground = Brushes.White,
                FontWeight = FontWeights.SemiBold,
                BorderThickness = new Thickness(0),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // The result is set before the 150 ms fade starts, so it is already final when Close
            // lets ShowDialog return.
            yesBtn.Click += (s, e) =>
            {
                result = true;
                var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
                fadeOut.Completed += (s2, e2) => dialog.Close();
                dialog.BeginAnimation(Window.OpacityProperty, fadeOut);
            };

            noBtn.Click += (s, e) =>
            {
                result = false;
                var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(0, TimeSpan.FromMilliseconds(150));
                fadeOut.Completed += (s2, e2) => dialog.Close();
                dialog.BeginAnimation(Window.OpacityProperty, fadeOut);
            };

            btnPanel.Children.Add(yesBtn);
            btnPanel.Children.Add(noBtn);

            System.Windows.Controls.Grid.SetRow(titleText, 0);
            System.Windows.Controls.Grid.SetRow(msgText, 1);
            System.Windows.Controls.Grid.SetRow(btnPanel, 2);

            panel.Children.Add(titleText);
            panel.Children.Add(msgText);
            panel.Children.Add(btnPanel);

            border.Child = panel;
            dialog.Content = border;

            var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300))
            {
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            };
            dialog.Loaded += (s, e) => dialog.BeginAnimation(Window.OpacityProperty, fadeIn);
            // Blocks here until one of the buttons' fade-outs closes the window, or until the
            // window is closed some other way.
            dialog.ShowDialog();

            return result;
        }
    }
}
