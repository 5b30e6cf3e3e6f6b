/*
 * Clears tiles from this object's Tilemap wherever an object tagged Bullet touches it, one tile
 * per contact point.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DestructableTile : NetworkBehaviour
{
    public Tilemap destructableTilemap;

    // Start is called before the first frame update
    void Start()
    {
        destructableTilemap = GetComponent<Tilemap>();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.tag == "Bullet")
        {
            Debug.Log("Contact");
            Vector3 hitPosition = Vector3.zero;
            foreach(ContactPoint2D hit in collision.contacts)
            {
                // Steps 0.01 units against the contact normal so the sampled point lies off the
                // exact contact surface, which gives WorldToCell a definite cell to clear.
                hitPosition.x = hit.point.x - 0.01f * hit.normal.x;
                hitPosition.y = hit.point.y - 0.01f * hit.normal.y;
                destructableTilemap.SetTile(destructableTilemap.WorldToCell(hitPosition), null);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
