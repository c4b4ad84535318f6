/*
 * Holds the fixed web, API and update-feed addresses and picks the update feed for the running
 * platform.
 */
namespace QClick.Consts
{
    public static class Const
    {
        public const string BaseUrl = "https://app.example/";
        public const string ApiBaseUrl = "https://api.app.example/";
        public const string VersionUrlWindows = "https://updates.app.example/releases";
        public const string VersionUrlMacOSArm64 = "https://updates.app.example/macos/releases/arm64";
        public const string VersionUrlMacOSX64 = "https://updates.app.example/macos/releases/x64";
        /// <summary>
        /// On macOS only an Arm64 process gets the arm64 feed, so an x64 process run under
        /// translation gets the x64 feed. Every other OS, Linux included, gets the Windows feed.
        /// </summary>
        public static string VersionUrl
        {
            get
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                {
                    if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.Arm64)
                        return VersionUrlMacOSX64;
                    return VersionUrlMacOSArm64;
                }
                return VersionUrlWindows;
            }
        }
    }
}
