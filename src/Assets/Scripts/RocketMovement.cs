/*
 * Moves a server-spawned rocket straight along its facing. When it hits floor, zombie, boss or
 * prop objects, it spawns a networked explosion, plays the explosion sound through every player
 * and destroys the rocket. Zombies and props that are hit are destroyed too, and zombie hits also
 * leave a networked blood effect; boss hits remove only the rocket. Other tags leave the rocket
 * flying until the timer set in ShootRocket removes it.
 */
using UnityEngine;
using Mirror;

public class RocketMovement : NetworkBehaviour
{
    public float speed = 10f;
    public GameObject explosion;
    public GameObject bloodPrefab;
    void Start()
    {
        // Players present when the rocket starts never collide with it, so the shooter is not
        // struck by its own rocket; only players existing at that moment are affected.
        foreach(GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            Physics2D.IgnoreCollision(player.GetComponent<Collider2D>(), this.gameObject.GetComponent<Collider2D>());
            Physics2D.IgnoreCollision(this.gameObject.GetComponent<Collider2D>(), player.GetComponent<Collider2D>());
        }
    }

    void Update()
    {
        // transform.right follows the rotation copied from the launcher at spawn, and unscaled
        // time keeps the rocket at speed units per second even if Time.timeScale changes.
        transform.position += transform.right * speed * Time.unscaledDeltaTime;
    }

    public void PlayExplosion()
    {
        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            player.GetComponent<PlayerKeyStuff>().SoundExplode();
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag != "Player" || collision.gameObject.tag != "Bullet")
        {
            if (collision.gameObject.tag == "Floor")
            {
                PlayExplosion();

                // The explosion is scaled up 3x and removed after 1.05 seconds; the same steps
                // repeat in each branch below.
                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                temp.transform.localScale = new Vector2(3, 3);
                Destroy(temp, 1.05f);
                Destroy(gameObject);
            }

            if (collision.gameObject.tag == "Zombie")
            {
                PlayExplosion();

                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                temp.transform.localScale = new Vector2(3, 3);
                Destroy(temp, 1.05f);
                GameObject temporary = Instantiate(bloodPrefab, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temporary);
                temporary.transform.position = transform.position;
                Destroy(collision.gameObject);
                Destroy(gameObject);
            }

            // The boss object is left in place; only the rocket is removed.
            if (collision.gameObject.tag == "Boss")
            {
                PlayExplosion();

                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                temp.transform.localScale = new Vector2(3, 3);
                Destroy(temp, 1.05f);
                Destroy(gameObject);
            }

            if(collision.gameObject.tag == "Prop")
            {
                PlayExplosion();

                GameObject temp = Instantiate(explosion, transform.position, Quaternion.identity);
                NetworkServer.Spawn(temp);
                temp.transform.position = transform.position;
                temp.transform.localScale = new Vector2(3, 3);
                Destroy(temp, 1.05f);
                Destroy(collision.gameObject);
                Destroy(gameObject);
            }
        }
        
    }
}
