/*
 * Controls the local player in two phases. Before start, the player rides the object named Plane
 * with gravity off and a camera that tracks the flight, and leaves it on Space past x -5 or on
 * reaching x 183.83. After start it handles double jumps, left and right running, camera following
 * and weapon cycling. Weapon swaps and the ready flag are applied on one side and relayed: a
 * command applies the change on the server and broadcasts an RPC, which skips copies that already
 * have it. Floor collisions reset jumping, and Limit triggers teleport the player.
 */
using System.Collections;
using UnityEngine;
using Mirror;

public class PlayerKeyStuff : NetworkBehaviour
{
    public Animator animator;

    [SerializeField]
    public float speed = 1;

    public bool isAnimated;

    Rigidbody2D rb;

    [SerializeField]
    public GameObject[] Weapons;
    /// <summary>
    /// Index into Weapons of the active weapon: weapon 0 uses ShootRocket and weapon 1 uses
    /// ShootBullets.
    /// </summary>
    int weaponNumber;

    public bool isStarted;

    public string PlayerName;

    public bool isReady;

    bool OnGround;
    /// <summary>
    /// Counts jumps since the last floor contact, so a ground jump plus one air jump are allowed.
    /// </summary>
    int jumpCount;

    /// <summary>
    /// True from leaving the plane until the first floor contact; while set, the camera tracks the
    /// player's height and the music is started.
    /// </summary>
    bool JustJumpedOutOfPlane;

    public float volume = 0.5f;

    /// <summary>
    /// Last camera position recorded while the plane was between x 15 and 175, reused once the
    /// plane flies beyond that.
    /// </summary>
    Vector3 lastCameraPosition;

    public AudioSource audioSource;
    public AudioSource audioSource2;

    public AudioClip explosion;
    public AudioClip gunshot;
    public AudioClip rpg_shot;
    public AudioClip fortunateSon;

    public GameObject parachute;

    public void Start()
    {
        isStarted = false;
        rb = GetComponent<Rigidbody2D>();
        if(this.isLocalPlayer)
        {
            GetComponent<SpriteRenderer>().color = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
        }
        weaponNumber = 0;
        // weaponNumber starts at 0 but localSwapWeapon advances it first, so with two weapons the
        // player starts on weapon 1, the bullets.
        localSwapWeapon();
        // A host broadcasts directly; a remote client asks the server to swap and broadcast.
        if (isServer && isLocalPlayer)
        {
            RpcSwapWeapon();
        } else if (isLocalPlayer)
        {
            CmdSwapWeapon();
        }
    }

    public void Update()
    {
        if (this.isLocalPlayer == true)
        {
            // Si le player n'est pas commencé
            if (isStarted == false)
            {
                // Until start, the player is pinned to the plane every frame.
                transform.position = GameObject.Find("Plane").transform.position;
                if (Input.GetKeyDown(KeyCode.Space) && transform.position.x > -5)
                {
                    InitiateFun();
                }
            }

            // si il a commencé
            else
            {
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    if (jumpCount == 0 || jumpCount == 1)
                    {
                        // Zeroing vertical velocity first makes every jump the same 300-unit
                        // impulse from rest, even mid-fall.
                        rb.velocity = new Vector2(rb.velocity.x, 0);
                        rb.AddForce(new Vector2(0, 300));
                        Debug.Log("jump");
                        jumpCount++;
                    }
                }

                if (Input.GetKeyUp(KeyCode.D) || Input.GetKeyUp(KeyCode.RightArrow))
                {
                    if (isAnimated == true)
                    {
                        animator.Play("IdleRight");
                    }
                }

                if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    if (isAnimated == true)
                    {
                        animator.Play("IdleLeft");
                    }
                }

                // debug
                if (Input.GetKeyDown(KeyCode.R))
                {
                    transform.position = new Vector2(-5, 10);
                }

                if (Input.GetKeyDown(KeyCode.Tab))
                {
                    // Swaps this copy first, then propagates the swap so the other copies of this
                    // player follow.
                    localSwapWeapon();
                    if (isServer)
                    {
                        RpcSwapWeapon();
                    }
                    else
                    {
                        CmdSwapWeapon();
                    }
                }

            }
        }
    }

    void InitiateFun()
    {
        isStarted = true;
        Camera.main.transform.position = new Vector3(transform.position.x, 3.3f, -10);
        Camera.main.gameObject.GetComponent<UnityEngine.U2D.PixelPerfectCamera>().assetsPPU = 6;
        rb.gravityScale = 1;
        Debug.Log("FixedUpdate Space");

        // Re-enables the children that GameManager deactivates during the lobby.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }

        localSwapWeapon();
        if (isServer)
        {
            RpcSwapWeapon();
        }
        else
        {
            CmdSwapWeapon();
        }
        JustJumpedOutOfPlane = true;
    }

    public void FixedUpdate()
    {
        if (this.isLocalPlayer == true)
        {
            if (isStarted == false)
            {
                if (Input.GetKeyDown(KeyCode.Space) && transform.position.x > -5)
                {
                    InitiateFun();
                }
                else
                {
                    // Fixed wide view with lower PPU while in the plane; overwritten below once
                    // the plane passes x 15.
                    Camera.main.transform.position = new Vector3(15.4f, 11.61f, -10);
                    Camera.main.gameObject.GetComponent<UnityEngine.U2D.PixelPerfectCamera>().assetsPPU = 3;
                    rb.gravityScale = 0;
                    // Example: with the plane at x 100 it stores (100, 11.61, -10). At x 180
                    // nothing is stored, so the camera stays at the last position under 175. At x
                    // 10 the camera stays at 15.4.
                    if (transform.position.x > 15 && transform.position.x < 175)
                    {
                        lastCameraPosition = new Vector3(transform.position.x, Camera.main.transform.position.y, -10);
                    }
                    if (transform.position.x > 15)
                    {
                        Camera.main.transform.position = lastCameraPosition;
                    }
                    if (transform.position.x > 183.83f)
                    {
                        InitiateFun();
                    }
                }
            }

            else
            {
                float moveHorizontal = 0;
                //stay idle
                if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                {
                    if (isAnimated == true && !Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.D))
                    {
                        animator.Play("Idle");
                    }
                }

                // && binds tighter than ||, so A alone always moves left, while the left arrow
                // counts only with both right keys released.
                if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.D) && !Input.GetKey(KeyCode.RightArrow))
                {
                    moveHorizontal = -10;
                    if (isAnimated == true)
                    {
                        animator.Play("LeftRun");
                    }

                    // Flips the held weapon sprite to face left; Weapons[1] is also moved to the
                    // left side, whichever weapon is active.
                    Weapons[weaponNumber].GetComponent<SpriteRenderer>().flipY = true;
                    Weapons[1].transform.localPosition = new Vector3(-0.08714281f, 0.02428572f, -3);
                }

                if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                {
                    // Skipped whenever a left key is held, so with A and D both held the player
                    // still moves left.
                    if (!Input.GetKey(KeyCode.A) && !Input.GetKey(KeyCode.LeftArrow))
                    {
                        moveHorizontal = 10;
                        if (isAnimated == true)
                        {
                            animator.Play("RightRun");
                        }

                        Weapons[weaponNumber].GetComponent<SpriteRenderer>().flipY = false;
                        Weapons[1].transform.localPosition = new Vector3(0.0899f, 0.02428572f, -3);
                    }
                }

                if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.LeftArrow))
                {
                    moveHorizontal = 0;
                }

                if (Input.GetKeyUp(KeyCode.D) || Input.GetKeyUp(KeyCode.RightArrow))
                {
                    moveHorizontal = 0;
                }

                // Camera x follows the player but never goes below 0.
                if (transform.position.x > 0)
                {
                    Camera.main.transform.position = new Vector3(transform.position.x, Camera.main.transform.position.y, -10);

                }
                else
                {
                    Camera.main.transform.position = new Vector3(0, Camera.main.transform.position.y, -10);
                }

                // Camera y follows the player only between 3 and 11; outside that range it keeps
                // its last height.
                if (transform.position.y > 3 && transform.position.y < 11)
                {
                    Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, transform.position.y, -10);
                }
                else
                {
                    Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -10);
                }

                // While falling from the plane, the camera follows height without limits. The
                // music call repeats each step but only starts the song when nothing is playing.
                if (JustJumpedOutOfPlane == true)
                {
                    Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, transform.position.y, -10);
                    SoundPlayFortunateSon();
                }

                rb.velocity = new Vector2(moveHorizontal * speed, rb.velocity.y);
            }

        }
    }

    IEnumerator DisableAnimatorCamera()
    {
        yield return new WaitForSeconds(1);
        Camera.main.GetComponent<Animator>().enabled = false;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Floor")
        {
            // Landing ends the plane-drop state, restores both jumps and removes the parachute.
            OnGround = true;
            JustJumpedOutOfPlane = false;
            jumpCount = 0;
            parachute.SetActive(false);
        }

        if (collision.gameObject.tag == "Player")
        {
            // Players stop colliding with each other from their first contact on.
            Physics2D.IgnoreCollision(collision.collider, GetComponent<Collider2D>());
        }
    }

    [Command]
    private void DisableParachute()
    {
        parachute.SetActive(false);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Floor")
        {
            OnGround = true;
            jumpCount = 0;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Floor")
        {
            OnGround = false;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Limit")
        {
            transform.position = new Vector2(-5, 10);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.tag == "prop")
        {
            Debug.Log("Tu peux monter");
        }
    }


    /// <summary>
    /// Example with two weapons: from 1 it goes to 2, hides Weapons[1], wraps to 0, shows
    /// Weapons[0] and enables ShootRocket. From 0 it goes to 1, hides Weapons[0], shows Weapons[1]
    /// and enables ShootBullets. Indices above 1 leave both shooters unchanged.
    /// </summary>
    void localSwapWeapon()
    {
        Debug.Log("local swap");
        weaponNumber += 1;
        if (weaponNumber > 0)
        {
            Weapons[weaponNumber - 1].SetActive(false);
        }
        if (weaponNumber >= Weapons.Length)
        {
            weaponNumber = 0;
        }
        Weapons[weaponNumber].SetActive(true);
        if (weaponNumber == 0)
        {
            GetComponent<ShootBullets>().enabled = false;
            GetComponent<ShootRocket>().enabled = true;

            Weapons[0].SetActive(true);
        }
        else if (weaponNumber == 1)
        {
            GetComponent<ShootBullets>().enabled = true;
            GetComponent<ShootRocket>().enabled = false;

            Weapons[1].SetActive(true);
        }
    }

    [Command]
    void CmdSwapWeapon()
    {
        // Runs on the server: swaps the server's copy, then tells the clients.
        Debug.Log("Command swap");
        localSwapWeapon();
        RpcSwapWeapon();
    }

    [ClientRpc]
    void RpcSwapWeapon()
    {
        Debug.Log("ClientRpc swap");
        // The owner swapped before sending, and the server's copy was already swapped locally or
        // in the command, so a second swap would skip a weapon.
        if (isLocalPlayer || isServer)
        {
            return;
        }
        localSwapWeapon();
    }

    public void localPlayerReady(bool ready)
    {
        isReady = ready;
    }

    [Command]
    public void CmdlocalPlayerReady(bool ready)
    {
        // The server copy is the one GameManager counts.
        localPlayerReady(ready);
        RpclocalPlayerReady(ready);
    }

    [ClientRpc]
    void RpclocalPlayerReady(bool ready)
    {
        // The owner is skipped; the other clients mirror the server's flag.
        if (isLocalPlayer)
        {
            return;
        }
        localPlayerReady(ready);
    }

    public void SoundShootRocket()
    {
        audioSource.PlayOneShot(rpg_shot, volume);
    }
    public void SoundShootBullet()
    {
        audioSource.PlayOneShot(gunshot, volume);

    }
    public void SoundExplode()
    {
        audioSource.PlayOneShot(explosion, volume);

    }

    public void SoundPlayFortunateSon()
    {
        // Repeated calls from FixedUpdate and the plane launch don't restart the song while it is
        // playing.
        if (audioSource2.isPlaying == false)
        {
            audioSource2.PlayOneShot(fortunateSon);
        }
    }
}
