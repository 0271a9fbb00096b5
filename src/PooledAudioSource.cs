using System.Collections;
using UnityEngine;

/// <summary>
/// One pooled world sound: plays a clip once and goes back to its pool when the clip has finished.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class PooledAudioSource : MonoBehaviour
{
    [SerializeField] private string poolTag = "SFX";

    private AudioSource _source;

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
    }

    public void Play(AudioClip clip, float volume, float pitch, bool spatial)
    {
        _source.clip = clip;
        _source.volume = volume;
        _source.pitch = pitch;
        _source.loop = false;
        _source.spatialBlend = spatial ? 1f : 0f;
        _source.Play();

        StopAllCoroutines();
        StartCoroutine(ReturnWhenFinished());
    }

    private IEnumerator ReturnWhenFinished()
    {
        // Checked each frame, because the clip plays in real time whatever the time scale.
        while (_source.isPlaying)
        {
            yield return null;
        }
        ObjectPooler.Instance.ReturnToPool(gameObject, poolTag);
    }
}
