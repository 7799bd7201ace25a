// Stand-in for UnityEngine.XR (XRSettings, InputTracking, XRNode): no headset exists, so settings are stored
// and tracking reports the origin with no rotation.
namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftEye = 0,
        RightEye = 1,
        CenterEye = 2,
        Head = 3,
        LeftHand = 4,
        RightHand = 5,
        GameController = 6,
        TrackingReference = 7,
        HardwareTracker = 8
    }

    public static class XRSettings
    {
        public static bool enabled { get; set; }

        public static string loadedDeviceName { get; private set; } = "";

        public static void LoadDeviceByName(string deviceName)
        {
            loadedDeviceName = deviceName ?? "";
        }
    }

    public static class InputTracking
    {
        public static Vector3 GetLocalPosition(XRNode node) => new Vector3(0f, 0f, 0f);

        public static Quaternion GetLocalRotation(XRNode node) => new Quaternion(0f, 0f, 0f, 1f);
    }
}
