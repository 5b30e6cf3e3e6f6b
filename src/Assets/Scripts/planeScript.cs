/*
 * Once the object passes x 277, it is shrunk to 0.01, put back at (-2.3, 11.6) and has its
 * Animator switched off.
 */
using UnityEngine;
using Mirror;
public class planeScript : NetworkBehaviour
{

    void Update()
    {
        if(transform.position.x > 277)
        {
            transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            transform.position = new Vector2(-2.3f, 11.6f);
            gameObject.GetComponent<Animator>().enabled = false;
        }
    }
}
