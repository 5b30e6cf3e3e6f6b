/*
 * Plays the tutorial video in place of the ready panel and swaps them back once the video's length
 * has passed in real time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialScript : MonoBehaviour
{
    public GameObject TutorialVideo;
    public GameObject ReadyPanel;

    public void PlayTutorial()
    {
        TutorialVideo.SetActive(true);
        ReadyPanel.SetActive(false);
        StartCoroutine(SetBackStuff());
    }

    IEnumerator SetBackStuff()
    {
        // The wait uses real time, so it runs the same whatever Time.timeScale is.
        yield return new WaitForSecondsRealtime((float)TutorialVideo.GetComponent<UnityEngine.Video.VideoPlayer>().length);
        TutorialVideo.SetActive(false);
        ReadyPanel.SetActive(true);
    }
}
