/*
 * Deals 100000 damage through ReceiveDamage to whatever enters its trigger.
 */
using Mirror;
using UnityEngine;

public class LimitFloor : NetworkBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        collision.gameObject.GetComponent<ReceiveDamage>().TakeDamage(100000);
    }
}
