using Obrotro.Settings.Common.Services;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace ZaltaTor.Services
{
    /// <summary>
    /// Implementation of IUIDialogService that uses Windows Forms dialogs.
    /// Uses WinForms FolderBrowserDialog which has proper parent window support.
    /// </summary>
    public class UIDialogService : IUIDialogService
    {
        /// <summary>
        /// Wraps a raw Win32 window handle so it can be passed to WinForms dialog ShowDialog.
        /// </summary>
        private sealed class Win32Window : IWin32Window
        {
            /// <summary>
            /// A null owner is allowed by ShowDialog. Then the dialog is owned by the active window
            /// instead of this handle.
            /// </summary>
            public Win32Window(IntPtr handle) => Handle = handle;
            public IntPtr Handle { get; }
        }

        public (bool Success, string? SelectedPath) ShowFolderBrowserDialog(string? initialPath = null, bool showNewFolderButton = true)
        {
            // The WinForms dialogs need the STA UI thread, so every call from a background thread
            // is marshaled there and blocks until the dialog closes.
            return InvokeOnUiThread(() =>
            {
                try
                {
                    using (var folderDialog = new FolderBrowserDialog())
                    {
                        // FolderBrowserDialog only has description text and path selection - no filters
                        folderDialog.ShowNewFolderButton = showNewFolderButton;

                        // Set initial path if provided and valid
                        // FolderBrowserDialog uses SelectedPath property
                        if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
                        {
                            folderDialog.SelectedPath = initialPath;
                        }


                        // FolderBrowserDialog.ShowDialog accepts an IWin32Window owner — bridge
                        // the WPF MainWindow to a native window handle so the dialog opens modal
                        // to it (not modal to whatever window happens to be active).
                        var folderResult = folderDialog.ShowDialog(GetOwnerWindow());
                        // An OK result with an empty path still counts as a failure, so callers
                        // only get (true, path) with a non-blank path.
                        if (folderResult == WinFormsDialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                        {
                            return (true, folderDialog.SelectedPath);
                        }

                        return (false, null);
                    }
                }
                catch (Exception ex)
                {
                    LogService.Logger.Instance.Error($"Error showing folder browser dialog: {ex.Message}");
                    return (false, null);
                }
            });
        }

        public (bool Success, string[] FileNames) ShowOpenFileDialog(string? initialDirectory = null, string? filter = null, bool multiSelect = false)
        {
            return InvokeOnUiThread(() =>
            {
                try
                {
                    using (var openFileDialog = new OpenFileDialog())
                    {
                        openFileDialog.Multiselect = multiSelect;

                        if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                        {
                            openFileDialog.InitialDirectory = initialDirectory;
                        }

                        if (!string.IsNullOrEmpty(filter))
                        {
                            openFileDialog.Filter = filter;
                        }

                        // Cancel or any error returns a null array despite the non-nullable
                        // FileNames type, so callers must check Success before reading FileNames.
                        var result = openFileDialog.ShowDialog(GetOwnerWindow());
                        if (result == WinFormsDialogResult.OK && openFileDialog.FileNames.Length > 0)
                        {
                            return (true, openFileDialog.FileNames);
                        }

                        return (false, null);
                    }
                }
                catch (Exception ex)
                {
                    LogService.Logger.Instance.Error($"Error showing open file dialog: {ex.Message}");
                    return (false, null);
                }
            });
        }

        public (bool Success, string? FilePath) ShowSaveFileDialog(string? defaultFileName = null, string? initialDirectory = null, string? filter = null, string? defaultExtension = null)
        {
            return InvokeOnUiThread(() =>
            {
                try
                {
                    using (var saveFileDialog = new SaveFileDialog())
                    {
                        if (!string.IsNullOrEmpty(defaultFileName))
                        {
                            saveFileDialog.FileName = defaultFileName;
                        }

                        if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                        {
                            saveFileDialog.InitialDirectory = initialDirectory;
                        }

                        if (!string.IsNullOrEmpty(filter))
                        {
                            saveFileDialog.Filter = filter;
                        }

                        // DefaultExt is added when the user types a name without an extension. A
                        // leading dot is optional.
                        if (!string.IsNullOrEmpty(defaultExtension))
                        {
                            saveFileDialog.DefaultExt = defaultExtension;
                        }

                        var result = saveFileDialog.ShowDialog(GetOwnerWindow());
                        if (result == WinFormsDialogResult.OK && !string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                        {
                            return (true, saveFileDialog.FileName);
                        }

                        return (false, null);
                    }
                }
                catch (Exception ex)
                {
                    LogService.Logger.Instance.Error($"Error showing save file dialog: {ex.Message}");
                    return (false, null);
                }
            });
        }

        /// <summary>
        /// Returns the WPF main window wrapped as a WinForms dialog owner, or null if there is none.
        /// </summary>
        private static IWin32Window? GetOwnerWindow()
        {
            var owner = System.Windows.Application.Current?.MainWindow;
            if (owner == null)
            {
                return null;
            }

            // The handle is zero until the main window has been shown. In that case the dialog
            // opens unowned, the same as when there is no MainWindow.
            var hWnd = new WindowInteropHelper(owner).Handle;
            return hWnd != IntPtr.Zero ? new Win32Window(hWnd) : null;
        }

        /// <summary>
        /// Runs <paramref name="func"/> on the UI thread that owns <c>Application.Current</c>.
        /// If we are already on that thread (or there is no application) the call is direct;
        /// otherwise it is marshaled via that Dispatcher's <c>Invoke</c>.
        /// </summary>
        private static T InvokeOnUiThread<T>(Func<T> func)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // If there is no Application the function runs on the calling thread. A dialog opened
            // from a non-STA thread would then throw, and the caller's catch logs that error.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return func();
            }

            // Dispatcher.Invoke is synchronous and can deadlock if the UI thread is waiting on
            // this caller.
            return dispatcher.Invoke(func);
        }
    }
}
