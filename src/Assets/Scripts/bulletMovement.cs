/*
 * Moves a bullet along its facing. On trigger contact with floor, zombie, boss or prop objects, it
 * spawns a networked explosion that lasts 1.05 seconds and destroys the bullet. Only props are
 * destroyed along with it; zombies and bosses are left to their own damage handling.
 */
using UnityEngine;
using Mirror;
public class bulletMovement : NetworkBehaviour
{
    public float speed = 10f;
    public GameObject explosion;
    void Update()
    {
        // Unscaled time keeps the speed constant even if Time.timeScale changes, and
        // transform.right comes from the gun rotation at spawn.
        transform.position += transform.right * speed * Time.unscaledDeltaTime;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag != "Player" || collision.tag != "Bullet")
        {
            if (collision.tag == "Floor")
            {
                // Unlike rocket explosions, bullet explosions keep the prefab's scale.
                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                Destroy(temp, 1.05f);
                Destroy(gameObject);
            }

            if (collision.tag == "Zombie")
            {
                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                Destroy(temp, 1.05f);
                Destroy(gameObject);
            }

            if (collision.tag == "Boss")
            {
                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                Destroy(temp, 1.05f);
                Destroy(gameObject);
            }

            if (collision.tag == "Prop")
            {
                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                Destroy(temp, 1.05f);
                Destroy(collision.gameObject);
                Destroy(gameObject);
            }
        }
    }
}
