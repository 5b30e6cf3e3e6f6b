/*
 * Walks a zombie toward the nearest player and plays random groans at random intervals. The target
 * is chosen at start, after any collision, and every frame while none is set. GetClosestPlayer
 * returns null when no player exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class ZombieMovement : NetworkBehaviour
{
    public float speed = 5f;

    private Transform closestPlayer;

    public AudioSource audioSource;
    public List<AudioClip> audioClips;

    bool isGroaning;

    void Start()
    {
        closestPlayer = GetClosestPlayer();
    }

    void Update()
    {
        if (closestPlayer != null)
        {
            // MoveTowards never overshoots, so the zombie stops on the target's position instead
            // of going past it.
            transform.position = Vector2.MoveTowards(transform.position, closestPlayer.position, speed * Time.deltaTime);
        }
        else
        {
            closestPlayer = GetClosestPlayer();
        }

        // isGroaning stops a new wait from starting while one is pending; since PlayOneShot makes
        // isPlaying true, the next wait begins after the clip ends.
        if(!audioSource.isPlaying && !isGroaning)
        {
            isGroaning = true;
            StartCoroutine(PlaySound());
        }
    }

    private IEnumerator PlaySound()
    {
        // Integer Random.Range excludes its max, so the wait is 5 to 19 whole seconds and the clip
        // index is 0 to Count - 1. An empty clip list gives index 0, which throws.
        yield return new WaitForSecondsRealtime(Random.Range(5, 20));
        audioSource.PlayOneShot(audioClips[Random.Range(0, audioClips.Count)]);
        isGroaning = false;
    }

    Transform GetClosestPlayer()
    {
        List<Transform> targets = new List<Transform>();

        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            targets.Add(player.transform);
        }

        Transform bestTarget = null;
        float closestDistance = Mathf.Infinity;
        Vector3 currentPosition = transform.position;
        foreach (Transform potentialTarget in targets)
        {
            float distanceToTarget = Vector2.Distance(potentialTarget.position, currentPosition);
            // Strict less-than keeps the first player found when two are tied, and distance uses x
            // and y only.
            if (distanceToTarget < closestDistance)
            {
                bestTarget = potentialTarget;
                closestDistance = distanceToTarget;
            }
        }

        return bestTarget;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        closestPlayer = GetClosestPlayer();
    }
}
