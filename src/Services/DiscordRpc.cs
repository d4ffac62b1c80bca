/*
 * Starts, updates and stops Discord Rich Presence through the native discord-rpc.dll. Any call to
 * an import throws DllNotFoundException when the file is absent, which is what the two checks let
 * callers avoid. The two nested types are marshaled into the library's C layouts, so their field
 * order and field types are part of the contract.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LostAlphaConfigurator.Services
{
    /// <summary>
    /// P/Invoke wrapper of discord-rpc.dll, the file that the launch tab downloads beside the configurator
    /// </summary>
    public static class DiscordRpc
    {
        private const string DllName = "discord-rpc.dll";

        /// <summary>
        /// Only tests for a Discord folder under the local application data directory; it does not
        /// check whether the client is running.
        /// </summary>
        public static bool DiscordInstalled =>
            Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Discord"));

        /// <summary>
        /// The name is relative, so File.Exists resolves it against the current working directory.
        /// </summary>
        public static bool ExistDiscordRpcDll => File.Exists(DllName);

        public static void Initialize(string p_applicationId, ref EventHandlers p_handlers, bool p_autoRegister)
        {
            // No Steam id is passed, so the null string reaches native code as a null pointer.
            Discord_Initialize(p_applicationId, ref p_handlers, p_autoRegister, null);
        }

        public static void UpdatePresence(RichPresence p_presence)
        {
            Discord_UpdatePresence(p_presence);
        }

        public static void Shutdown()
        {
            Discord_Shutdown();
        }

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void Discord_Initialize(string p_applicationId, ref EventHandlers p_handlers, bool p_autoRegister, string p_optionalSteamId);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void Discord_UpdatePresence(RichPresence p_presence);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void Discord_Shutdown();

        /// <summary>
        /// DiscordEventHandlers: the six callbacks, all left empty
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct EventHandlers
        {
            /// <summary>
            /// Each entry is a native function pointer; IntPtr.Zero means no callback is
            /// registered.
            /// </summary>
            public IntPtr ready;
            public IntPtr disconnected;
            public IntPtr errored;
            public IntPtr joinGame;
            public IntPtr spectateGame;
            public IntPtr joinRequest;
        }

        /// <summary>
        /// DiscordRichPresence in its native field order
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class RichPresence
        {
            /// <summary>
            /// With a sequential layout the strings marshal as ANSI char pointers, and because
            /// RichPresence is a class it is passed to native code by reference.
            /// </summary>
            public string state;
            public string details;
            public long startTimestamp;
            public long endTimestamp;
            public string largeImageKey;
            public string largeImageText;
            public string smallImageKey;
            public string smallImageText;
            public string partyId;
            public int partySize;
            public int partyMax;
            public string matchSecret;
            public string joinSecret;
            public string spectateSecret;
            public sbyte instance;
        }
    }
}
