namespace Obrotro.Settings.Common.Services
{
    /// <summary>
    /// Dialogs a provider can show over the settings window.
    /// </summary>
    public interface IUIDialogService
    {
        (bool Success, string? SelectedPath) ShowFolderBrowserDialog(string? initialPath = null, bool showNewFolderButton = true);

        (bool Success, string[] FileNames) ShowOpenFileDialog(string? initialDirectory = null, string? filter = null, bool multiSelect = false);

        (bool Success, string? FilePath) ShowSaveFileDialog(string? defaultFileName = null, string? initialDirectory = null, string? filter = null, string? defaultExtension = null);
    }
}
