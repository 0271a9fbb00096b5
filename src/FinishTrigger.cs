/*
 * Ends the level the first time the player enters this trigger: it fades the music, then either
 * plays a final timeline and fades out when it finishes, or, without one, locks the player's
 * movement and fades out at once.
 */
using UnityEngine;
using UnityEngine.Playables;

public class FinishTrigger : MonoBehaviour
{
    [SerializeField] private PlayableDirector finalTimeline;
    [SerializeField] private float fadeDuration = 2f;
    [SerializeField] private float waitInBlack = 1f;

    /// <summary>
    /// Latches on the first player entry, so re-entering or a second player collider cannot start
    /// the ending twice.
    /// </summary>
    private bool _isActivated;

    private void OnTriggerEnter(Collider other)
    {
        if (!_isActivated && other.CompareTag("Player"))
        {
            _isActivated = true;
            StartEnding();
        }
    }

    private void StartEnding()
    {
        if (AudioManager.Instance)
        {
            AudioManager.Instance.StopMusic(fadeDuration);
        }

        if (finalTimeline != null)
        {
            CutsceneManager.Instance.PlayCutscene(finalTimeline, () => 
            {
                UIManager.Instance.FinalFadeAndExit(fadeDuration, waitInBlack);
            });
        }
        else
        {
            PlayerController player = FindFirstObjectByType<PlayerController>();
            if (player) player.LockMovement(true);
            
            UIManager.Instance.FinalFadeAndExit(fadeDuration, waitInBlack);
        }
    }
}
