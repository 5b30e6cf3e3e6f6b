/*
 * Runs the server-side lobby and start sequence. Before the game starts, each frame it keeps the
 * plane and zombie spawns hidden, deactivates every player's children and counts players whose
 * PlayerKeyStuff reports ready. When the ready count matches the connected count, it hides the
 * ready panel on clients. In the same frame it shrinks all players, schedules the plane launch at
 * two seconds and the players' return to full size at four, and enables the spawns. PlayerReady
 * and PlayerCancel are client-side entry points that send the ready flag through the local
 * player's command.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class GameManager : NetworkBehaviour
{
    public GameObject[] ZombieSpawns;

    public bool isGameStarted;
    public bool isEveryoneReady;
    public bool isPlaneStarted;

    public GameObject plane;

    public GameObject ReadyPanel;

    Vector3 lastCameraPosition;

    NetworkManager networkManager;

    // Start is called before the first frame update
    void Start()
    {
        isGameStarted = false;

        networkManager = GameObject.Find("NetworkManager").GetComponent<NetworkManager>();
    }

    // Update is called once per frame
    void Update()
    {
        if(isServer == true)
        {
            if (isGameStarted == false && isEveryoneReady == false)
            {
                // The plane stays at 0.01 scale through the lobby and only becomes visible at 30
                // when LaunchPlane runs.
                plane.transform.localScale = new Vector2(0.01f, 0.01f);
                int playerOnline = networkManager.numPlayers;
                int readyPlayer = 0;
                GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
                foreach (GameObject player in allPlayers)
                {
                    for (int i = 0; i < player.transform.childCount; i++)
                    {
                        player.transform.GetChild(i).gameObject.SetActive(false);
                    }
                    player.GetComponent<PlayerKeyStuff>().enabled = true;

                    if (player.GetComponent<PlayerKeyStuff>().isReady == true)
                    {
                        readyPlayer += 1;
                    }
                }
                // At least one player is needed: with nobody connected, 0 ready equals 0 online
                // but must not start. With 3 online and 2 ready it keeps waiting.
                if (readyPlayer == playerOnline && playerOnline > 0)
                {
                    RpcRemoveReadyPanel();
                    isEveryoneReady = true;
                    isGameStarted = true;
                }

                DisableSpawnZombies();
            }

            // Reached in the same frame the flags are set above. Clearing isEveryoneReady makes
            // this block run once, and isGameStarted keeps the lobby block from running again.
            if (isEveryoneReady == true)
            {
                isEveryoneReady = false;
                GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
                foreach (GameObject player in allPlayers)
                {
                    // At 0.01 scale players are effectively invisible until SetPlayerBackActive
                    // restores them to 7.
                    player.transform.localScale = new Vector2(0.01f, 0.01f);
                }
                StartCoroutine(SetPlayerBackActive());
                StartCoroutine(LaunchPlane());
                isPlaneStarted = true;
                EnableSpawnZombies();
            }
        }
    }

    IEnumerator SetPlayerBackActive()
    {
        yield return new WaitForSeconds(4);
        // Clients rescale their copies through the RPC, and the loop below rescales the server's
        // own copies.
        RpcSetPlayerBackActive();
        GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in allPlayers)
        {
            player.transform.localScale = new Vector2(7f, 7f);
        }
    }

    [ClientRpc]
    void RpcSetPlayerBackActive()
    {
        GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in allPlayers)
        {
            player.transform.localScale = new Vector2(7f, 7f);
        }
    }

    IEnumerator LaunchPlane()
    {
        yield return new WaitForSeconds(2);

        GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in allPlayers)
        {
            player.GetComponent<PlayerKeyStuff>().SoundPlayFortunateSon();
        }

        plane.transform.localScale = new Vector2(30f, 30f);
        plane.GetComponent<Animator>().enabled = true;
        plane.GetComponent<Animator>().Play("plane_drop");
        isPlaneStarted = true;
        Debug.Log("isplanestaerded : " + isPlaneStarted);
    }

    public void PlayerReady()
    {
        // Runs on the client and needs a local player to exist. The lobby count reads the server
        // copy of the flag, which the command sets.
        NetworkClient.localPlayer.gameObject.GetComponent<PlayerKeyStuff>().CmdlocalPlayerReady(true);
        Debug.Log("Ready");
    }

    public void PlayerCancel()
    {
        NetworkClient.localPlayer.gameObject.GetComponent<PlayerKeyStuff>().CmdlocalPlayerReady(false);
        Debug.Log("Cancel");
    }

    [ClientRpc]
    void RpcRemoveReadyPanel()
    {
        ReadyPanel.SetActive(false);
    }

    void DisableSpawnZombies()
    {
        foreach(GameObject spawn in ZombieSpawns)
        {
            spawn.SetActive(false);
        }
    }

    void EnableSpawnZombies()
    {
        foreach (GameObject spawn in ZombieSpawns)
        {
            spawn.SetActive(true);
        }
    }
}
