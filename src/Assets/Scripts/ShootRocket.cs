/*
 * Same aim-and-fire flow as the gun, for a rocket launcher: the local player's click asks the
 * server to spawn a rocket at the launcher's pose, and the launcher turns toward the mouse each
 * physics step.
 */
using UnityEngine;
using Mirror;
public class ShootRocket : NetworkBehaviour
{
    [SerializeField] private GameObject rocketPrefab;
    [SerializeField] private float rocketSpeed;
    [SerializeField] private float rocketTime = 5f;
    [SerializeField] public GameObject rpg;
    void Update()
    {
        if (isLocalPlayer)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Sound plays locally on every player object at once, and CmdBoom plays none on
                // the server.
                CmdBoom();

                foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
                {
                    player.GetComponent<PlayerKeyStuff>().SoundShootRocket();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (isLocalPlayer)
        {
            Vector2 direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - rpg.transform.position;
            direction.Normalize();

            float rotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            rpg.transform.rotation = Quaternion.Euler(0, 0, rotation);
        }
    }

    [Command]
    void CmdBoom()
    {
        GameObject rocket = Instantiate(rocketPrefab, rpg.transform.position, rpg.transform.rotation);

        rocket.GetComponent<RocketMovement>().speed = rocketSpeed;

        NetworkServer.Spawn(rocket);
        // Rockets that hit nothing are removed after rocketTime, 5 seconds by default.
        Destroy(rocket, rocketTime);
    }
}
