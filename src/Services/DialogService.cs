using System.Windows;
using WpfApp1.Controls;

namespace WpfApp1.Services
{
    /// <summary>
    /// Passes an explicit title, so the default title in ErrorDialog.ShowMissingFile is not used
    /// here.
    /// </summary>
    public static class DialogService
    {
        /// <summary>Mostra um diálogo de “arquivo não encontrado”.</summary>
        public static ErrorDialog.DialogAction ShowMissingFile(Window owner, string filePath)
            => ErrorDialog.ShowMissingFile(owner, filePath, "Arquivo não encontrado");
    }
}
