/*
 * Declares update-check operations; CheckForUpdates returns a uint whose meaning implementers
 * define.
 */
using UpdaterServiceUtility.Models;

namespace NativeReceiverUpdaterHelper
{
    public interface IAutoUpdateHelper
    {
        uint CheckForUpdates();

        void AdminCheckForUpdates(string tempLocPath);

        void CheckForUpdatesUtil();
    }
}
