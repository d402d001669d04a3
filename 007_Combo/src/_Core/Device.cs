/*
 * Read-only device facts, taken from Unity's SystemInfo on each access, with the OS type fixed to
 * "windows".
 */
using UnityEngine;

namespace _Core
{
    /// <summary>
    /// Device facts sent with every request.
    /// </summary>
    public static class Device
    {
        public static string UUID => SystemInfo.deviceUniqueIdentifier;
        public static string DeviceName => SystemInfo.deviceName;
        public static string Model => SystemInfo.deviceModel;
        public static string OSType => "windows";
        public static string OSVersion => SystemInfo.operatingSystem;
    }
}
