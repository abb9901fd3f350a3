/*
 * Forwards each call unchanged to the static NativeUpdaterHelper. SettingsManager receives it
 * through its constructor as an INativeUpdaterHelperStub.
 */
using System.Text;

namespace NativeReceiverUpdaterHelper
{
    public class NativeUpdaterHelperStub : INativeUpdaterHelperStub
    {
        public UpdaterServiceUtility.Models.AUTOUPADTE_POLICY_OWNER GetAutoUpdatePolicyOwner()
        {
            return NativeUpdaterHelper.GetAutoUpdatePolicyOwner();
        }

        public bool IsPreviousAdminInstall()
        {
            return NativeUpdaterHelper.IsPreviousAdminInstall();
        }

        /// <summary>
        /// Returns the native result code. The folder path comes back through the caller's
        /// StringBuilder.
        /// </summary>
        public int CopyAUBinariesToTempLoc(System.Text.StringBuilder tempLocPath)
        {
            return NativeUpdaterHelper.CopyAUBinariesToTempLoc(tempLocPath);
        }
    }
}
