/*
 * Plays the AudioSource on its object and fades it: FadeIn starts it silent and raises the volume
 * to full over fadeTime seconds, FadeOut lowers it to zero over the given seconds and stops it.
 */
using System.Collections;
using UnityEngine;

public class CustomAudioSource : MonoBehaviour
{
    [SerializeField]
    private float fadeTime = 1f;

    private AudioSource audioSource;
    private Coroutine fade;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void Play()
    {
        StopFade();
        audioSource.volume = 1f;
        audioSource.Play();
    }

    public void Stop()
    {
        StopFade();
        audioSource.Stop();
    }

    public void FadeIn()
    {
        StopFade();
        audioSource.volume = 0f;
        audioSource.Play();
        fade = StartCoroutine(Fade(1f, fadeTime));
    }

    public void FadeOut(float time)
    {
        StopFade();
        fade = StartCoroutine(Fade(0f, time));
    }

    private void StopFade()
    {
        if (fade != null)
        {
            StopCoroutine(fade);
            fade = null;
        }
    }

    private IEnumerator Fade(float target, float time)
    {
        float start = audioSource.volume;
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            audioSource.volume = start + (target - start) * t / time;
            yield return null;
        }
        audioSource.volume = target;
        if (target == 0f)
        {
            audioSource.Stop();
        }
        fade = null;
    }
}
