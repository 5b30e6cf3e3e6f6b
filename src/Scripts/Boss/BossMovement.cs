/*
 * Drives a boss that idles until its Animator is enabled. Three real-time seconds later it plays
 * the walk animation and starts moving. From then on, Update keeps two loops going: a jump every
 * two seconds and a random sideways push every second. Each loop's flag is set when its coroutine
 * starts and cleared in the RPC that applies the force, so the next Update starts it again.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class BossMovement : NetworkBehaviour
{
    public Animator animator;

    private bool isMoving;
    private bool isJumping;
    /// <summary>
    /// Set once and never cleared, so the wake-up delay runs only once.
    /// </summary>
    private bool isWaking;
    private bool isWandering;

    private Rigidbody2D rb;
   
    void Start()
    {
        rb = this.gameObject.GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        if (animator.enabled == true && isMoving == false && isWaking == false)
        {
            isWaking = true;
            StartCoroutine(EnableMovement());
        }

        if(isJumping == false && isMoving == true)
        {
            isJumping = true;
            StartCoroutine(Jump());
        }

        if(isMoving == true && isWandering == false)
        {
            isWandering = true;
            StartCoroutine(MoveInARandomWay());
        }
    }

    IEnumerator EnableMovement()
    {
        yield return new WaitForSecondsRealtime(3);
        RpcEnableMovement();
    }

    IEnumerator Jump()
    {
        yield return new WaitForSecondsRealtime(2);
        RpcJump();
    }

    IEnumerator MoveInARandomWay()
    {
        yield return new WaitForSecondsRealtime(1);
        RpcMoveInARandomWay();
    }

    [ClientRpc]
    void RpcJump()
    {
        // This is the boss, and we make it jump
        Debug.Log("Boss Jump");
        // Integer Random.Range excludes the upper bound, so the upward push is 300 to 699.
        rb.AddForce(new Vector2(0, Random.Range(300, 700)));
        isJumping = false;
    }

    [ClientRpc]
    void RpcEnableMovement()
    {
        // This is the boss, enable movement
        animator.Play("monster_dirt_walk");
        isMoving = true;
    }

    [ClientRpc]
    void RpcMoveInARandomWay()
    {
        // This is the boss, enable movement and give him a random movement
        rb.AddForce(new Vector2(Random.Range(-100,100), 0));
        isWandering = false;
    }

}
