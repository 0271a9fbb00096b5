/*
 * Plays a Timeline cutscene with the player frozen and hands control back when it stops.
 * PlayCutscene sets the Cutscene state, hides all screens, locks movement and disables the
 * CharacterController before playing. OnCutsceneFinished is hooked to the director's stopped
 * event; it reverses these steps and runs the caller's callback.
 */
using UnityEngine;
using UnityEngine.Playables;
using System;

public class CutsceneManager : Singleton<CutsceneManager>
{
    private PlayableDirector _activeDirector;
    private Action _onCutsceneEnd;
    
    private CharacterController _playerCC;
    public bool IsCutscenePlaying { get; private set; }

    public void PlayCutscene(PlayableDirector director, Action onEnd = null)
    {
        if (director == null)
        {
            return;
        }

        // A new call takes over, so the old director's end no longer restores control.
        if (_activeDirector != null) _activeDirector.stopped -= OnCutsceneFinished;
        IsCutscenePlaying = true;
        _activeDirector = director;
        _onCutsceneEnd = onEnd;

        GameManager.Instance.SetState(GameState.Cutscene);
        UIManager.Instance.ShowScreen(UIScreenType.None);
        
        PlayerController player = FindFirstObjectByType<PlayerController>();
        if (player != null)
        {
            player.LockMovement(true);
            _playerCC = player.GetComponent<CharacterController>();
            if (_playerCC != null)
            {
                _playerCC.enabled = false;
            }
        }

        _activeDirector.stopped += OnCutsceneFinished;
        _activeDirector.Play();
    }

    private void OnCutsceneFinished(PlayableDirector director)
    {
        IsCutscenePlaying = false;
        // PlayCutscene subscribes again on every call, so removing the handler here stops it
        // stacking on a reused director.
        director.stopped -= OnCutsceneFinished;
        
        PlayerController player = FindFirstObjectByType<PlayerController>();
        if (player != null)
        {
            if (_playerCC != null)
            {
                _playerCC.enabled = true;
            }
            player.LockMovement(false);
        }

        // Gameplay is set before the callback runs, so the callback can still move the game to
        // another state.
        GameManager.Instance.SetState(GameState.Gameplay);

        if (_onCutsceneEnd != null)
        {
            _onCutsceneEnd.Invoke();
        }
        _onCutsceneEnd = null;
    }

    public void SkipCutscene()
    {
        if (_activeDirector != null && IsCutscenePlaying)
        {
            // Jumping to the end and evaluating applies the last frame before Stop. Stop then
            // raises stopped, so a skip ends through OnCutsceneFinished like a normal finish.
            _activeDirector.time = _activeDirector.duration;
            _activeDirector.Evaluate();
            _activeDirector.Stop();
        }
    }
}
