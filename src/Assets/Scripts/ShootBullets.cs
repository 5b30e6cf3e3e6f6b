/*
 * Lets the local player aim a gun at the mouse and fire bullets that the server spawns and times
 * out.
 */
using UnityEngine;
using Mirror;
public class ShootBullets : NetworkBehaviour
{
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private float bulletSpeed;
    [SerializeField] private float bulletTime = 2f;
    [SerializeField] public GameObject gun;
    void Update()
    {
        if(isLocalPlayer)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // A click sends CmdShoot to the server and plays the shot sound locally through
                // every player object.
                CmdShoot();

                foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
                {
                    player.GetComponent<PlayerKeyStuff>().SoundShootBullet();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (isLocalPlayer)
        {
            // Angle from the gun to the cursor in degrees: a cursor straight above gives atan2(1,
            // 0) = 90, so the gun's right axis points up.
            Vector2 direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - gun.transform.position;
            direction.Normalize();

            float rotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            gun.transform.rotation = Quaternion.Euler(0, 0, rotation);
        }
    }

    [Command]
    void CmdShoot()
    {
        // The bullet takes the gun's position and rotation, so bulletMovement flies it along the
        // aimed direction; it is removed after bulletTime seconds if nothing else destroys it.
        GameObject bullet = Instantiate(bulletPrefab, gun.transform.position, gun.transform.rotation);

        bullet.GetComponent<bulletMovement>().speed = bulletSpeed;
        gameObject.GetComponent<PlayerKeyStuff>().SoundShootBullet();
        NetworkServer.Spawn(bullet);
        Destroy(bullet, bulletTime);
    }
}
