/*
 * Takes hits for the player as its IDamageable. A hit is dropped while invulnerable, outside
 * Gameplay, or once health is at zero; otherwise it lowers the stats' health, applies knockback
 * through PlayerController, plays the hurt sound and the screen shake, and starts a flash. The
 * flash coroutine keeps the player invulnerable for its whole length, tinting the leg renderers
 * and the current weapon model's renderers on and off through a shared MaterialPropertyBlock, then
 * clears the tint. It needs a PlayerController on the same object, fetched in Awake.
 */
using UnityEngine;
using Unity.Cinemachine;
using System.Collections;
using System.Collections.Generic;

public class PlayerDamageHandler : MonoBehaviour, IDamageable
{
    #region Variables

    [Header("Feedback Settings")]
    [SerializeField] private Renderer[] legRenderers;
    [SerializeField] private Color flashColor = new(1f, 0.5f, 0.5f, 1f);
    [SerializeField] private float invulnerabilityDuration = 1f;
    [SerializeField] private float flashSpeed = 0.1f;
    [SerializeField] private float shakeForce = 1f;
    [SerializeField] private AudioClip hurtSound;

    private PlayerController _controller;
    private CinemachineImpulseSource _impulse;
    private bool _isInvulnerable;
    /// <summary>
    /// One reused block; only the colour under the _BaseColor property is set on it.
    /// </summary>
    private MaterialPropertyBlock _propBlock;
    private int _colorPropertyID;
    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        _controller = GetComponent<PlayerController>();
        _impulse = GetComponent<CinemachineImpulseSource>();
        _propBlock = new MaterialPropertyBlock();
        _colorPropertyID = Shader.PropertyToID("_BaseColor");
    }
    #endregion

    #region Implementation

    /// <summary>
    /// Damage with no source: the player's own position and zero force mean no knockback.
    /// </summary>
    public void TakeDamage(float amount)
    {
        TakeDamage(amount, transform.position, 0f);
    }

    public void TakeDamage(float amount, Vector3 sourcePosition, float knockbackForce)
    {
        if (_isInvulnerable || GameManager.Instance.CurrentState != GameState.Gameplay)
            return;

        if (_controller.Stats.currentHealth <= 0) return;

        _controller.Stats.TakeDamage(amount);

        if (knockbackForce > 0) _controller.AddKnockback(sourcePosition, knockbackForce);

        if (AudioManager.Instance && hurtSound) AudioManager.Instance.PlaySFX(hurtSound, 0.1f, 1f);

        if (_impulse) _impulse.GenerateImpulse(shakeForce);

        StartCoroutine(FlashRoutine());
    }

    /// <summary>
    /// Toggles the tint every flashSpeed seconds until the summed steps reach
    /// invulnerabilityDuration: 1 s at 0.1 s gives ten toggles, five of them tinted. Renderers are
    /// gathered again at each toggle, so a weapon swapped mid-flash is included. Setting a null
    /// block removes the override and shows each material's own colour.
    /// </summary>
    private IEnumerator FlashRoutine()
    {
        _isInvulnerable = true;
        float timer = 0f;
        bool isColored = false;

        while (timer < invulnerabilityDuration)
        {
            var renderersList = GetAllRenderers();

            isColored = !isColored;

            if (isColored)
            {
                _propBlock.SetColor(_colorPropertyID, flashColor);
                foreach (var rend in renderersList)
                {
                    rend.SetPropertyBlock(_propBlock);
                }
            }
            else
            {
                foreach (var rend in renderersList)
                {
                    rend.SetPropertyBlock(null);
                }
            }

            yield return new WaitForSeconds(flashSpeed);
            timer += flashSpeed;
        }

        ResetColor();

        _isInvulnerable = false;
    }

    private void ResetColor()
    {
        var renderers = GetAllRenderers();
        foreach (var rend in renderers)
        {
            rend.SetPropertyBlock(null);
        }
    }

    /// <summary>
    /// Collects the leg renderers that are not null, plus every renderer under the current weapon
    /// model.
    /// </summary>
    private List<Renderer> GetAllRenderers()
    {
        List<Renderer> list = new();

        if (legRenderers != null)
        {
            foreach (var r in legRenderers)
            {
                if (r != null) list.Add(r);
            }
        }

        if (_controller.CurrentModelInstance != null)
        {
            Renderer[] weaponRenderers = _controller.CurrentModelInstance.GetComponentsInChildren<Renderer>();
            list.AddRange(weaponRenderers);
        }

        return list;
    }
    #endregion
}
