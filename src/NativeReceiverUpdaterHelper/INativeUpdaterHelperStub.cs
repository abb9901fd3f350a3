/*
 * Declares the policy-owner, prior-admin-install and binary-copy queries an updater helper must
 * supply.
 */
using System.Text;
using UpdaterServiceUtility.Models;

namespace NativeReceiverUpdaterHelper
{
    public interface INativeUpdaterHelperStub
    {
        AUTOUPADTE_POLICY_OWNER GetAutoUpdatePolicyOwner();

        bool IsPreviousAdminInstall();

        int CopyAUBinariesToTempLoc(StringBuilder tempLocPath);
    }
}
