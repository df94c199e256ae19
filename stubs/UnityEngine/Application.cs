// Stand-in for the engine (UnityEngine): the application state the host reports.
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer,
        WebGLPlayer,
    }

    public static class Application
    {
        /// <summary>True while the host plays; false is edit mode.</summary>
        public static bool isPlaying { get; set; }

        private static RuntimePlatform? hostPlatform;

        /// <summary>The platform the host runs on: worked out from this machine's OS until the host sets it.</summary>
        public static RuntimePlatform platform
        {
            get => hostPlatform ??
                (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
                : RuntimeInformation.IsOSPlatform(OSPlatform.Create("BROWSER")) ? RuntimePlatform.WebGLPlayer
                : RuntimePlatform.LinuxPlayer);
            set => hostPlatform = value;
        }
    }
}
