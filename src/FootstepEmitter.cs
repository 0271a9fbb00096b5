/*
 * Plays a random footstep clip at this object's position when OnFootstep is called, but only while
 * the parent character moves faster than a threshold.
 */
using UnityEngine;
using UnityEngine.AI;

public class FootstepEmitter : MonoBehaviour
{
    [SerializeField] private AudioClip[] stepSounds;
    [SerializeField] private float volume = 0.4f;
    [SerializeField] private float velocityThreshold = 0.1f;

    private CharacterController _parentCC;
    private NavMeshAgent _parentAgent;

    private void Awake()
    {
        // The CharacterController's velocity is preferred over a NavMeshAgent's when both are
        // found; with neither, velocity is zero and no step ever sounds.
        _parentCC = GetComponentInParent<CharacterController>();
        _parentAgent = GetComponentInParent<NavMeshAgent>();
    }

    public void OnFootstep()
    {
        if (ShouldPlaySound())
        {
            PlaySound();
        }
    }

    private bool ShouldPlaySound()
    {
        // Animation events can fire while the body stands still, so only a moving parent makes a sound.
        Vector3 velocity = _parentCC != null ? _parentCC.velocity : _parentAgent != null ? _parentAgent.velocity : Vector3.zero;
        return velocity.magnitude > velocityThreshold;
    }

    private void PlaySound()
    {
        if (stepSounds == null || stepSounds.Length == 0) return;

        // Random.Range with integer bounds excludes the upper bound, so any index from 0 to
        // Length-1 can be picked.
        AudioClip sound = stepSounds[Random.Range(0, stepSounds.Length)];
        
        if (AudioManager.Instance)
        {
            AudioManager.Instance.PlayWorldSFX(sound, transform.position, 0.15f, volume);
        }
    }
}
