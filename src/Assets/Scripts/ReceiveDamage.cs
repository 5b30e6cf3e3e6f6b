/*
 * Tracks a networked hit-point count for players, zombies and bosses, lowers it on contact with
 * tagged objects, and shows it in world-space health bars and, for the local player, a screen
 * slider. Only the server changes currentHealth, and Mirror's SyncVar carries the value to
 * clients. Every instance redraws its own bars when TakeDamage runs on it. At zero health the
 * server either destroys the object, or resets health and calls RpcRespawn so each client moves it
 * back to where it stood in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.UI;

public class ReceiveDamage : NetworkBehaviour
{
    /// <summary>
    /// Changed by the server and passed to clients through SyncVar.
    /// </summary>
    [SyncVar]
    private int currentHealth;

    [SerializeField] private int maxHealth = 10;
    /// <summary>
    /// Objects with this tag cost one point on trigger or collision contact.
    /// </summary>
    [SerializeField] private string enemyTag;
    [SerializeField] private bool destroyOnDeath;

    /// <summary>
    /// Respawn point, recorded once in Start from the object's position with z dropped.
    /// </summary>
    private Vector2 initialPosition;

    void Start()
    {
        currentHealth = maxHealth;

        initialPosition = transform.position;
        
        // Each tag has its own child bar under Square, reset here to its full size; TakeDamage
        // shrinks it from these values.
        if(this.gameObject.tag == "Player")
        {
            if (isLocalPlayer)
            {
                // Only the local player's copy drives the shared on-screen slider, so other
                // players' Start does not overwrite it.
                GameObject.Find("HealthBarBig").GetComponent<Slider>().maxValue = maxHealth;
                GameObject.Find("HealthBarBig").GetComponent<Slider>().value = maxHealth;
            }
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthPlayer").transform.localPosition = new Vector3(0, 0, -1);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthPlayer").transform.localScale = new Vector2(0.95f, 0.76f);
        }
        if(this.gameObject.tag == "Zombie")
        {
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthZombie").transform.localPosition = new Vector3(0, 0, -1);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthZombie").transform.localScale = new Vector2(0.95f, 0.76f);
        }
        if (this.gameObject.tag == "Boss")
        {
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthBoss").transform.localPosition = new Vector3(0, 0, -1);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthBoss").transform.localScale = new Vector2(0.9737499f, 0.76f);
        }
    }

    /// <summary>
    /// Trigger contact with an enemyTag object costs one point, and a bullet is also removed so
    /// that one bullet hits only once.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.tag == enemyTag)
        {
            TakeDamage(1);
            if(collider.tag == "Bullet")
            {
                Destroy(collider.gameObject);
            }
        }

    }
    /// <summary>
    /// On a player, zombie contact switches off collision with that zombie, freezes movement and
    /// reverses horizontal velocity as a knockback; ActivateCollision restores both a second later.
    /// If enemyTag is also Zombie, the second check adds another point, so that contact costs 2.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Zombie" && gameObject.tag == "Player")
        {
            Physics2D.IgnoreCollision(collision.collider, GetComponent<Collider2D>());
            TakeDamage(1);
            GetComponent<PlayerKeyStuff>().speed = 0;
            GetComponent<Rigidbody2D>().velocity = new Vector2(GetComponent<Rigidbody2D>().velocity.x * -1f, GetComponent<Rigidbody2D>().velocity.y);

            StartCoroutine(ActivateCollision(collision));
        }

        if(collision.gameObject.tag == enemyTag)
        {
            TakeDamage(1);
        }
    }

    /// <summary>
    /// Health drops only on the server, but the bar changes below happen on each instance that
    /// calls this, once per call whatever the amount.
    /// </summary>
    public void TakeDamage(int amount)
    {
        if(isServer)
        {
            currentHealth = currentHealth - amount;
        }

        if (this.gameObject.tag == "Player")
        {
            if(isLocalPlayer)
            {
                // On clients this is the last value synced from the server.
                GameObject.Find("HealthBarBig").GetComponent<Slider>().value = currentHealth;
            }
            // Each call takes 0.1 off the width scale and shifts the bar by 0.05, half of that, so
            // for a centred sprite one edge stays fixed. After 3 hits from 0.95 the scale is 0.65
            // at x -0.15.
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthPlayer").transform.localPosition -= new Vector3(0.05f, 0);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthPlayer").transform.localScale -= new Vector3(0.1f, 0);
        }
        if (this.gameObject.tag == "Zombie")
        {
            // Zombie bars jump straight to a fixed half-width state on any hit rather than
            // shrinking per point.
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthZombie").transform.localPosition = new Vector3(-0.24f, 0f, -1f);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthZombie").transform.localScale = new Vector2(0.47f, 0.76f);
        }
        if(this.gameObject.tag == "Boss")
        {
            if(isServer)
            {
                // RpcEnableAnimationBoss turns the Animator on in each client's copy of the boss.
                CmdEnableAnimationBoss();
                RpcEnableAnimationBoss();
            }
            // Boss bar loses 0.05 of width per call with a 0.025 shift, e.g. 0.9737499 becomes
            // 0.8737499 after two hits.
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthBoss").transform.localPosition -= new Vector3(0.025f, 0f);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthBoss").transform.localScale -= new Vector3(0.05f, 0f);
        }

        // Death is checked only on the server, where health actually changes.
        if (isServer && currentHealth <= 0)
        {
            if (destroyOnDeath)
            {
                Destroy(this.gameObject);
            }

            else
            {
                // Objects that are not destroyed are refilled and sent back to their start.
                currentHealth = maxHealth;

                RpcRespawn();
            }
        }

        Debug.Log(transform.name + " took damage, he has " + currentHealth + " left");
    }

    [ClientRpc]
    void RpcRespawn()
    {
        // Runs on each client, using the position that client recorded in its own Start.
        transform.position = initialPosition;

        if(this.gameObject.tag == "Player")
        {
            if(isLocalPlayer)
            {
                GameObject.Find("HealthBarBig").GetComponent<Slider>().value = maxHealth;
            }
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthPlayer").transform.localPosition = new Vector3(0, 0, -1);
            this.gameObject.transform.Find("Square").gameObject.transform.Find("HealthPlayer").transform.localScale = new Vector2(0.95f, 0.76f);
        }
    }

    /// <summary>
    /// Waits one real-time second, unaffected by Time.timeScale, then sets speed to a fixed 1 and
    /// lets the two colliders hit each other again.
    /// </summary>
    private IEnumerator ActivateCollision(Collision2D collision)
    {
        yield return new WaitForSecondsRealtime(1f);

        GetComponent<PlayerKeyStuff>().speed = 1f;
        Physics2D.IgnoreCollision(collision.collider, GetComponent<Collider2D>(), false);
    }

    [Command]
    void CmdEnableAnimationBoss()
    {
        gameObject.GetComponent<Animator>().enabled = true;
    }

    [ClientRpc]
    void RpcEnableAnimationBoss()
    {
        gameObject.GetComponent<Animator>().enabled = true;
    }
}
