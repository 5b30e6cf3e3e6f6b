// Stand-in for Mirror networking, not Mirror's code: host mode only, one process that is the server
// and the local player's client, so [Command] and [ClientRpc] methods run where they are called.
using System;
using UnityEngine;

namespace Mirror
{
    public class Command : Attribute { }

    public class ClientRpc : Attribute { }

    public class SyncVar : Attribute { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isLocalPlayer => NetworkClient.localPlayer == gameObject;
    }

    public static class NetworkServer
    {
        public static bool active;

        // In host mode the object already lives where its only client plays: there is no one to send it to.
        public static void Spawn(GameObject obj) { }
    }

    public static class NetworkClient
    {
        public static GameObject localPlayer;
    }

    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;
        public int numPlayers;

        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkClient.localPlayer = Instantiate(playerPrefab, playerPrefab.transform.position, playerPrefab.transform.rotation);
            NetworkServer.Spawn(NetworkClient.localPlayer);
            numPlayers++;
        }
    }
}
