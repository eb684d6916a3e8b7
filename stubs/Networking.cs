// Stand-in for Unity's networking (UNet) and analytics: flags for a local host and client only;
// there is no network, and analytics events go to the console.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; private set; }

        public static bool Listen(int serverPort) => active = true;

        public static void Shutdown() => active = false;
    }

    public class NetworkClient
    {
        public static bool active { get; internal set; }

        public static void ShutdownAll() => active = false;
    }

    public static class ClientScene
    {
        public static NetworkClient ConnectLocalServer()
        {
            NetworkClient.active = true;
            return new NetworkClient();
        }
    }

    public class NetworkIdentity : Behaviour
    {
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) => Debug.Log("Analytics event: " + customEventName);
    }
}
