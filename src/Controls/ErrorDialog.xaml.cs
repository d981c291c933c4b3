/*
 * A modal WPF window that reports a missing file and records which button the user pressed.
 * ShowMissingFile fills the bound properties, shows the window and hands the stored ResultAction
 * back to the caller. The button handlers set ResultAction and close the window. The properties
 * raise no change notification, so they are set before the window is shown.
 */
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Windows;

namespace WpfApp1.Controls
{
    public partial class ErrorDialog : Window
    {
        public enum DialogAction { Ok, Retry, OpenFolder, None }

        // Propriedades para o XAML (via DataContext)
        public string TitleText { get; set; }
        public string Message { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// None means no action button was chosen, as when the window is closed by Close_Click or
        /// the title bar.
        /// </summary>
        public DialogAction ResultAction { get; private set; } = DialogAction.None;

        public ErrorDialog()
        {
            InitializeComponent();
            // Binding to itself lets the XAML read TitleText, Message and FilePath directly.
            DataContext = this;
        }

        /// <summary>Abre o diálogo de “arquivo não encontrado” e retorna a ação escolhida.</summary>
        public static DialogAction ShowMissingFile(Window owner, string filePath, string customTitle = "Arquivo não encontrado")
        {
            var dlg = new ErrorDialog
            {
                Owner = owner,
                TitleText = customTitle,
                Message = "Não encontrei o arquivo abaixo. Você pode abrir a pasta, copiar o caminho ou tentar novamente:",
                FilePath = filePath
            };

            dlg.ShowDialog();
            // A close without a choice leaves None, which is reported as Ok, so callers never
            // receive None.
            return dlg.ResultAction == DialogAction.None ? DialogAction.Ok : dlg.ResultAction;
        }

        #region Handlers dos botões do XAML

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null path copies an empty string, and clipboard errors are swallowed.
                Clipboard.SetText(FilePath ?? "");
            }
            catch { /* ignora falha de clipboard */ }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ResultAction = DialogAction.Ok;
            Close();
        }

        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            ResultAction = DialogAction.Retry;
            Close();
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // se o FilePath for arquivo, abre a pasta dele; se já for pasta, abre ela mesmo
                string target = Directory.Exists(FilePath) ? FilePath : Path.GetDirectoryName(FilePath);

                if (!string.IsNullOrEmpty(target) && Directory.Exists(target))
                {
                    Process.Start(new ProcessStartInfo("explorer.exe", target) { UseShellExecute = true });
                    // The window stays open, so a later Ok or Retry overwrites this, while Close
                    // keeps it.
                    ResultAction = DialogAction.OpenFolder;
                }
                else
                {
                    SystemSounds.Beep.Play();
                }
            }
            catch { /* ignorar */ }
        }

        #endregion
    }
}
