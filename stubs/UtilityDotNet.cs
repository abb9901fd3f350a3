// Stand-in for the outside utility library (UtilityDotNet) that locates the client's installation.
// Here the installation is the program's own folder: the build copies the settings page to
// WebModules\Settings\settings.html beside ZaltaTor.exe.
namespace UtilityDotNet
{
    public class GALRIZOHelper
    {
        /// <summary>The folder that holds WebModules\Settings.</summary>
        public string GetReceiverInstallPath() => AppContext.BaseDirectory;
    }
}
