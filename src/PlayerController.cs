/*
 * Drives the player character each frame: camera-relative walking with gravity and decaying
 * knockback, turning toward the mouse, dashes paid for with stamina, tweened weapon attacks that
 * hit enemies through sphere overlaps, highlighting of the nearest interactable, and switching
 * weapon forms. Start subscribes to InputManager events, and those handlers only store a direction
 * or start a coroutine. Update does the per-frame work only while GameManager reports Gameplay.
 * The handlers and coroutines share the flags _isDashing, _isAttacking and _isMovementLocked, so a
 * dash, an attack or a lock blocks the others' entry points. Death locks movement, changes the
 * game state and reloads the level after a delay.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using Unity.Cinemachine;
using DG.Tweening;

/// <summary>
/// Both required components are fetched in Awake, and RequireComponent makes Unity add them, so
/// those lookups find a component.
/// </summary>
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(CinemachineImpulseSource))]
public class PlayerController : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Extra horizontal velocity from hits. HandleMovement adds it on top of input movement and
    /// shrinks it toward zero each frame.
    /// </summary>
    private Vector3 _knockbackVelocity;
    /// <summary>
    /// Divides incoming knockback force: a force of 10 with a mass of 2 adds 5 units per second of
    /// push.
    /// </summary>
    [SerializeField] private float mass = 1f;
    /// <summary>
    /// Per-second rate of knockback decay; the lerp factor each frame is drag times deltaTime.
    /// </summary>
    [SerializeField] private float drag = 5f;

    [Header("Core Stats")]
    [SerializeField] private PlayerStats stats;
    [SerializeField] private float interactionRadius = 2.5f;

    [Header("Form & Weapon")]
    [SerializeField] private WeaponFormSO currentForm;
    [SerializeField] private Transform modelHolder;

    [Header("Animation")]
    [SerializeField] private Animator legAnimator;

    [Header("Layers")]
    [SerializeField] private LayerMask groundMask;
    [SerializeField] private LayerMask enemyMask;
    [SerializeField] private LayerMask interactableMask;

    [Header("Weapon Switching")]
    [SerializeField] private WeaponFormSO[] allForms;

    [Header("Audio")]
    [SerializeField] private AudioClip[] footstepSounds;
    [SerializeField] private AudioClip dashSound;
    [SerializeField] private AudioClip formChangeSound;
    [SerializeField] private float stepInterval = 0.4f;

    private CharacterController _cc;
    private Camera _mainCamera;
    private Vector2 _inputDir;
    private CinemachineImpulseSource _impulseSource;
    private Vector3 _moveVector;
    /// <summary>
    /// Applied as a fixed downward speed while airborne, not accumulated, because _moveVector is
    /// rebuilt every frame.
    /// </summary>
    private float _gravity = -9.81f;
    private bool _isDashing;
    private bool _isAttacking;
    /// <summary>
    /// Starts false and turns true only in ChangeForm, so attacks stay blocked until a form has
    /// been applied.
    /// </summary>
    private bool _canAttack;
    private bool _isMovementLocked;
    private float _lastAttackTime;
    /// <summary>
    /// The interactable that is currently lit; HandleInteraction acts on it and
    /// UpdateInteractionHighlight swaps it.
    /// </summary>
    private InteractableHighlighter _currentHighlight;
    /// <summary>
    /// The spawned weapon model under modelHolder; attack tweens move it and PlayerDamageHandler
    /// reads its renderers.
    /// </summary>
    private GameObject _currentModelInstance;
    private float _nextStepTime;
    #endregion

    #region Public Properties

    public PlayerStats Stats => stats;
    public GameObject CurrentModelInstance => _currentModelInstance;
    public WeaponFormSO CurrentForm => currentForm;
    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        _cc = GetComponent<CharacterController>();
        _impulseSource = GetComponent<CinemachineImpulseSource>();
        _mainCamera = Camera.main;
        // Stats are initialised here, before Start reads their health and stamina for the HUD.
        stats.Init();
    }

    private void Start()
    {
        // A saved checkpoint moves the player and restores the saved form before input is wired
        // up.
        if (SaveManager.Instance.Progress.HasCheckpoint)
        {
            Debug.Log($"Respawning at Checkpoint: {SaveManager.Instance.Progress.LastCheckpointPos}");

            // CharacterController keeps its own position and would override a direct transform
            // write, so it is disabled around the move, and Physics.SyncTransforms pushes the new
            // position to the physics scene.
            _cc.enabled = false;

            transform.position = SaveManager.Instance.Progress.LastCheckpointPos;
            Physics.SyncTransforms();

            _cc.enabled = true;

            string savedFormID = SaveManager.Instance.Progress.CurrentWeaponFormID;
            if (!string.IsNullOrEmpty(savedFormID))
            {
                // Matches the saved ID against the formID of each entry in allForms; an ID with no
                // match leaves the form unchanged here.
                WeaponFormSO savedForm = System.Array.Find(allForms, f => f.formID == savedFormID);
                if (savedForm != null)
                {
                    ChangeForm(savedForm);
                }
            }
            else if (currentForm != null)
            {
                ChangeForm(currentForm);
            }
        }

        // These handlers only store input or start coroutines; the actual movement runs in Update.
        InputManager.Instance.OnMove += HandleMoveInput;
        InputManager.Instance.OnSprintStarted += HandleDash;
        InputManager.Instance.OnAttack += HandleAttack;
        InputManager.Instance.OnInteract += HandleInteraction;

        // Applies whatever form is set at this point, possibly the restored one, so the model and
        // _canAttack are set up even without a checkpoint.
        if (currentForm != null) ChangeForm(currentForm);

        // The HUD gets the current values first, because the change events only report later
        // changes.
        if (UIManager.Instance.InGameUI != null)
        {
            UIManager.Instance.InGameUI.UpdateHealth(stats.currentHealth, stats.GetMaxHealth());
            UIManager.Instance.InGameUI.UpdateStamina(stats.currentStamina, stats.GetMaxStamina());

            stats.OnHealthChanged += UIManager.Instance.InGameUI.UpdateHealth;
            stats.OnStaminaChanged += UIManager.Instance.InGameUI.UpdateStamina;
        }

        stats.OnDeath += HandleDeath;
    }

    private void OnDestroy()
    {
        // The input singleton may already be gone during shutdown, and then there is nothing to
        // unsubscribe from.
        if (InputManager.Instance == null) return;

        InputManager.Instance.OnMove -= HandleMoveInput;
        InputManager.Instance.OnSprintStarted -= HandleDash;
        InputManager.Instance.OnAttack -= HandleAttack;
        InputManager.Instance.OnInteract -= HandleInteraction;
    }

    private void Update()
    {
        // Any state other than Gameplay, including Boot during respawn, freezes all player logic.
        if (GameManager.Instance.CurrentState != GameState.Gameplay)
        {
            return;
        }

        // Highlighting keeps running while movement is locked; stats logic, turning and walking do
        // not.
        UpdateInteractionHighlight();

        if (_isMovementLocked)
        {
            return;
        }

        stats.UpdateLogic();

        // During a dash, DashRoutine moves the CharacterController itself, so normal movement and
        // turning pause.
        if (!_isDashing)
        {
            HandleRotation();
            HandleMovement();
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Pushes the player away from sourcePosition in the horizontal plane. The direction is
    /// normalised before y is zeroed, so a source far above or below gives a shorter push, and a
    /// source at the player's own position gives none. Hits while locked and forces of zero or less
    /// are ignored.
    /// </summary>
    public void AddKnockback(Vector3 sourcePosition, float force)
    {
        if (_isMovementLocked) return;
        if (force <= 0) return;

        Vector3 direction = (transform.position - sourcePosition).normalized;
        direction.y = 0f;

        _knockbackVelocity += direction * (force / mass);
    }

    /// <summary>
    /// The controller is disabled for the same reason as in Start, and the stored move vector is
    /// cleared so no earlier motion carries over.
    /// </summary>
    public void TeleportTo(Vector3 position)
    {
        _cc.enabled = false;
        transform.position = position;
        _moveVector = Vector3.zero;
        _cc.enabled = true;
    }

    /// <summary>
    /// Locking zeroes motion and the leg animation at once. Unlocking only clears the flag, and
    /// movement resumes on the next Update.
    /// </summary>
    public void LockMovement(bool isLocked)
    {
        _isMovementLocked = isLocked;

        if (isLocked)
        {
            _moveVector = Vector3.zero;
            if (legAnimator != null) legAnimator.SetFloat("Speed", 0f);
        }
    }

    #endregion

    #region Movement Logic

    private void HandleMoveInput(Vector2 dir)
    {
        _inputDir = dir;
    }

    /// <summary>
    /// Flattens the camera's forward and right vectors so input moves the player on the ground
    /// plane whatever the camera's pitch; input (0,1) under a tilted camera still moves straight
    /// away from it horizontally. Speed is baseMoveSpeed times the form's moveSpeedMultiplier, or 1
    /// without a form.
    /// </summary>
    private void HandleMovement()
    {
        Vector3 forward = _mainCamera.transform.forward;
        Vector3 right = _mainCamera.transform.right;
        forward.y = 0f;
        right.y = 0f;
        forward.Normalize();
        right.Normalize();

        Vector3 targetMoveDir = (forward * _inputDir.y + right * _inputDir.x);

        float currentMoveSpeed = stats.baseMoveSpeed * (currentForm ? currentForm.moveSpeedMultiplier : 1f);

        _moveVector = targetMoveDir * currentMoveSpeed;

        if (!_cc.isGrounded)
        {
            _moveVector.y += _gravity;
        }

        // Each frame, knockback loses a drag*deltaTime share of what remains: with drag 5 at 0.02
        // s a frame it loses 10%, so 10 becomes 9. Below 0.1 it snaps to zero so it never lingers
        // as a tiny drift.
        if (_knockbackVelocity.magnitude > 0.1f)
        {
            _knockbackVelocity = Vector3.Lerp(_knockbackVelocity, Vector3.zero, drag * Time.deltaTime);
        }
        else
        {
            _knockbackVelocity = Vector3.zero;
        }

        // One move a frame: input, gravity and knockback together.
        Vector3 finalMove = _moveVector + _knockbackVelocity;

        _cc.Move(finalMove * Time.deltaTime);

        if (legAnimator != null)
        {
            // Speed is read from the controller's actual velocity, so walking into a wall shows
            // less leg movement than the input asks for.
            Vector3 horizontalVelocity = new Vector3(_cc.velocity.x, 0f, _cc.velocity.z);
            legAnimator.SetFloat("Speed", horizontalVelocity.magnitude);
        }
    }

    /// <summary>
    /// Turns toward the point under the mouse on groundMask within 100 units; when the ray hits
    /// nothing, the facing stays as it is. The target is moved to the player's height so the turn
    /// is only around the vertical axis, and the slerp closes the gap at a rate scaled by
    /// deltaTime.
    /// </summary>
    private void HandleRotation()
    {
        Ray ray = _mainCamera.ScreenPointToRay(Mouse.current.position.ReadValue());

        if (Physics.Raycast(ray, out RaycastHit hit, 100f, groundMask))
        {
            Vector3 lookTarget = hit.point;
            lookTarget.y = transform.position.y;

            Vector3 direction = (lookTarget - transform.position);
            // A cursor exactly at the player's position gives a zero vector, which LookRotation
            // can't use.
            if (direction != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, 15f * Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Ignored while already dashing or locked. The sound and the dash start only when
    /// TryConsumeStamina returns true.
    /// </summary>
    private void HandleDash()
    {
        if (_isDashing || _isMovementLocked)
        {
            return;
        }

        if (stats.TryConsumeStamina(stats.dashStaminaCost))
        {
            if (dashSound)
            {
                AudioManager.Instance.PlayWorldSFX(dashSound, transform.position, 0.1f, 0.8f);
            }

            StartCoroutine(DashRoutine());
        }
    }

    /// <summary>
    /// Moves the player a fixed distance over dashDuration: with dashDistance 5, a form multiplier
    /// of 1.2 and a duration of 0.2 s, the dash covers 6 units at 30 units per second. The layer is
    /// switched to Dashing for the length of the dash and restored afterwards.
    /// </summary>
    private IEnumerator DashRoutine()
    {
        _isDashing = true;

        int originalLayer = gameObject.layer;
        gameObject.layer = LayerMask.NameToLayer("Dashing");

        Vector3 forward = _mainCamera.transform.forward;
        Vector3 right = _mainCamera.transform.right;

        forward.y = 0f;
        right.y = 0f;
        forward.Normalize();
        right.Normalize();

        // The direction is taken once from the held input, so steering mid-dash has no effect;
        // with no input, the dash goes where the player faces.
        Vector3 dashDir = (forward * _inputDir.y + right * _inputDir.x).normalized;

        if (dashDir == Vector3.zero) dashDir = transform.forward;

        float speedMult = currentForm ? currentForm.dashSpeedMultiplier : 1f;
        float totalDistance = stats.dashDistance * speedMult;
        float duration = stats.dashDuration;
        float speed = totalDistance / duration;
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            Vector3 moveVector = dashDir * speed;
            // A constant downward push keeps the controller against the ground during the dash.
            moveVector.y = -5f;

            _cc.Move(moveVector * Time.deltaTime);

            elapsedTime += Time.deltaTime;
            yield return null;
        }

        gameObject.layer = originalLayer;

        _isDashing = false;
        // Clears the move vector so nothing carries over into the next HandleMovement.
        _moveVector = Vector3.zero;
    }
    #endregion

    #region Combat Logic

    /// <summary>
    /// Requires a form, no running attack, no lock, and the cooldown to have passed since the last
    /// attack started: a last attack at 10.0 s with a 0.5 s cooldown blocks until 10.5 s.
    /// </summary>
    private void HandleAttack()
    {
        if (!_canAttack || currentForm == null || _isAttacking || _isMovementLocked) return;

        if (Time.time < _lastAttackTime + currentForm.attackCooldown) return;

        StartCoroutine(AttackSequence());
    }

    /// <summary>
    /// _isAttacking stays set for the sum of the wind-up, active and recovery durations, timed
    /// separately from the tweens. Damage comes from callbacks inside the chosen animation, or from
    /// FireProjectile for Shoot; None only plays the swing sound and waits.
    /// </summary>
    private IEnumerator AttackSequence()
    {
        _isAttacking = true;
        _lastAttackTime = Time.time;

        if (_currentModelInstance != null)
        {
            // Stops any tween still running on the model and resets its pose, so each animation
            // starts from rest.
            _currentModelInstance.transform.DOKill();
            _currentModelInstance.transform.localRotation = Quaternion.identity;
            _currentModelInstance.transform.localPosition = Vector3.zero;
        }

        if (currentForm.swingSound)
        {
            AudioManager.Instance.PlayWorldSFX(currentForm.swingSound, transform.position, 0.1f, 1f);
        }

        switch (currentForm.animationType)
        {
            case WeaponAnimationType.Shoot:
                PerformShootAnimation();
                break;
            case WeaponAnimationType.Stab:
                PerformStabAnimation();
                break;
            case WeaponAnimationType.Swing:
                PerformSwingAnimation();
                break;
            case WeaponAnimationType.Smash:
                PerformSmashAnimation();
                break;
            case WeaponAnimationType.None:
            default:
                break;
        }

        yield return new WaitForSeconds(currentForm.windUpDuration + currentForm.activeDuration + currentForm.recoveryDuration);
        _isAttacking = false;
    }

    /// <summary>
    /// Fires at once, then a 0.05 s recoil back and upward returns to rest over 0.2 s; these
    /// timings don't use the form's durations.
    /// </summary>
    private void PerformShootAnimation()
    {
        FireProjectile();

        _currentModelInstance.transform.DOLocalMove(new Vector3(0, 0, -0.4f), 0.05f)
            .OnComplete(() => _currentModelInstance.transform.DOLocalMove(Vector3.zero, 0.2f));

        _currentModelInstance.transform.DOLocalRotate(new Vector3(-15, 0, 0), 0.05f)
            .OnComplete(() => _currentModelInstance.transform.DOLocalRotate(Vector3.zero, 0.2f));
    }

    /// <summary>
    /// Pulls back over the wind-up, thrusts forward over the active time and returns over recovery.
    /// Damage lands at the end of the wind-up, as the thrust begins.
    /// </summary>
    private void PerformStabAnimation()
    {
        Sequence seq = DOTween.Sequence();

        seq.Append(_currentModelInstance.transform.DOLocalMove(new Vector3(0, 0, -0.5f), currentForm.windUpDuration));
        seq.Append(_currentModelInstance.transform.DOLocalMove(new Vector3(0, 0, 1.5f), currentForm.activeDuration).SetEase(Ease.OutQuad));

        seq.InsertCallback(currentForm.windUpDuration, () => DealMeleeDamage());
        seq.Append(_currentModelInstance.transform.DOLocalMove(Vector3.zero, currentForm.recoveryDuration));
    }

    /// <summary>
    /// Rotates from -90 to 90 degrees around y, with damage in the middle of the active phase: a
    /// 0.2 s wind-up and a 0.3 s active phase put the hit at 0.35 s.
    /// </summary>
    private void PerformSwingAnimation()
    {
        Sequence seq = DOTween.Sequence();

        seq.Append(_currentModelInstance.transform.DOLocalRotate(new Vector3(0, -90, 0), currentForm.windUpDuration));
        seq.Append(_currentModelInstance.transform.DOLocalRotate(new Vector3(0, 90, 0), currentForm.activeDuration).SetEase(Ease.OutSine));

        seq.InsertCallback(currentForm.windUpDuration + (currentForm.activeDuration * 0.5f), () => DealMeleeDamage());

        seq.Append(_currentModelInstance.transform.DOLocalRotate(Vector3.zero, currentForm.recoveryDuration));
    }

    /// <summary>
    /// Raises the model and tilts it back, then drives it down. The recovery resets only rotation,
    /// because the downswing has already brought the position back to zero.
    /// </summary>
    private void PerformSmashAnimation()
    {
        Sequence seq = DOTween.Sequence();

        // Rotation and lift share the wind-up, so the impact callback fires as the downswing ends.
        float impactTime = currentForm.windUpDuration + currentForm.activeDuration;

        seq.Append(_currentModelInstance.transform.DOLocalRotate(new Vector3(-60, 0, 0), currentForm.windUpDuration).SetEase(Ease.OutSine));
        seq.Join(_currentModelInstance.transform.DOLocalMove(new Vector3(0, 1.5f, 0), currentForm.windUpDuration).SetEase(Ease.OutSine));

        seq.Append(_currentModelInstance.transform.DOLocalRotate(new Vector3(70, 0, 0), currentForm.activeDuration).SetEase(Ease.InExpo));
        seq.Join(_currentModelInstance.transform.DOLocalMove(Vector3.zero, currentForm.activeDuration).SetEase(Ease.InExpo));

        seq.InsertCallback(impactTime, () =>
        {
            DealMeleeDamage();
            if (!string.IsNullOrEmpty(currentForm.impactVFXTag))
            {
                // This effect is placed attackRange ahead of the player, separate from the
                // per-enemy effects DealMeleeDamage spawns on each hit.
                Vector3 vfxPos = transform.position + (transform.forward * currentForm.attackRange);
                ObjectPooler.Instance.SpawnFromPool(currentForm.impactVFXTag, vfxPos, Quaternion.identity);
            }
        });

        seq.Append(_currentModelInstance.transform.DOLocalRotate(Vector3.zero, currentForm.recoveryDuration));
    }

    /// <summary>
    /// Spawns the muzzle effect and the projectile at the MuzzlePoint child, falling back to one
    /// unit ahead and one unit up; Transform.Find checks only direct children of the model root.
    /// </summary>
    private void FireProjectile()
    {
        _impulseSource.GenerateImpulseWithForce(currentForm.screenShakeForce);

        Transform muzzle = _currentModelInstance.transform.Find("MuzzlePoint");

        Vector3 firePos = muzzle != null ? muzzle.position : transform.position + transform.forward + Vector3.up;

        if (!string.IsNullOrEmpty(currentForm.muzzleVFXTag))
        {
            ObjectPooler.Instance.SpawnFromPool(currentForm.muzzleVFXTag, firePos, transform.rotation);
        }

        if (!string.IsNullOrEmpty(currentForm.projectileTag))
        {
            GameObject projObj = ObjectPooler.Instance.SpawnFromPool(currentForm.projectileTag, firePos, transform.rotation);

            if (projObj != null)
            {
                Projectile proj = projObj.GetComponent<Projectile>();
                // Projectile damage is the form multiplier times the stats multiplier. A pooled
                // object without a Projectile is left unconfigured.
                proj?.Setup(currentForm.damageMultiplier * stats.GetDamageMultiplier(), false);
            }
        }
    }

    /// <summary>
    /// Checks a sphere of attackRadius centred halfway along attackRange in front of the player
    /// against enemyMask. Each collider with an IDamageable takes 10 times both multipliers, for
    /// example 10 × 1.5 × 2 = 30, plus the form's knockback from the player's position; colliders
    /// without one are skipped.
    /// </summary>
    private void DealMeleeDamage()
    {
        _impulseSource.GenerateImpulseWithForce(currentForm.screenShakeForce);
        Vector3 hitCenter = transform.position + (transform.forward * (currentForm.attackRange / 2f));
        Collider[] hits = Physics.OverlapSphere(hitCenter, currentForm.attackRadius, enemyMask);
        bool hitSomething = false;

        foreach (var hit in hits)
        {
            IDamageable damageable = hit.GetComponent<IDamageable>();
            if (damageable != null)
            {
                damageable.TakeDamage(10f * currentForm.damageMultiplier * stats.GetDamageMultiplier(), transform.position, currentForm.knockbackForce);

                if (!string.IsNullOrEmpty(currentForm.impactVFXTag))
                {
                    ObjectPooler.Instance.SpawnFromPool(currentForm.impactVFXTag, hit.transform.position + Vector3.up, Quaternion.identity);
                }

                hitSomething = true;
            }
        }

        // One impact sound per attack, and only if at least one damageable was hit.
        if (hitSomething && currentForm.impactSound)
        {
            AudioManager.Instance.PlayWorldSFX(currentForm.impactSound, hitCenter, 0.2f, 1.2f);
        }
    }
    #endregion

    #region Interaction & System

    /// <summary>
    /// Lights the nearest interactable within interactionRadius. The highlighter can sit on the
    /// collider or on a parent, and distance is measured to the highlighter's transform, not the
    /// collider. Highlight and Unhighlight are called only when the nearest one changes, not every
    /// frame.
    /// </summary>
    private void UpdateInteractionHighlight()
    {
        Collider[] results = Physics.OverlapSphere(transform.position, interactionRadius, interactableMask);

        InteractableHighlighter closest = null;
        float minDist = float.MaxValue;

        foreach (var col in results)
        {
            InteractableHighlighter potential = col.GetComponent<InteractableHighlighter>();
            if (potential == null) potential = col.GetComponentInParent<InteractableHighlighter>();

            if (potential != null)
            {
                float d = Vector3.Distance(transform.position, potential.transform.position);
                if (d < minDist)
                {
                    minDist = d;
                    closest = potential;
                }
            }
        }

        if (closest != _currentHighlight)
        {
            if (_currentHighlight != null) _currentHighlight.Unhighlight();

            _currentHighlight = closest;

            if (_currentHighlight != null) _currentHighlight.Highlight();
        }
    }

    private void HandleInteraction()
    {
        if (_currentHighlight != null)
        {
            IInteractable interactable = _currentHighlight.GetComponent<IInteractable>();
            interactable?.Interact(this);

            // Unity's null check on Object is true when no IInteractable was found or when the
            // component counts as destroyed. The reference is then dropped so the next Update
            // picks the target afresh.
            if (interactable as Object == null)
            {
                _currentHighlight = null;
            }
        }
    }

    /// <summary>
    /// Replaces the weapon model, enables attacks, updates the HUD, records the form ID in the save
    /// progress and plays a sound. Destroy on the old children takes effect at the end of the
    /// frame, while the new model exists straight away, so both sit under modelHolder until then.
    /// </summary>
    public void ChangeForm(WeaponFormSO newForm)
    {
        currentForm = newForm;
        _canAttack = true;

        foreach (Transform child in modelHolder)
        {
            Destroy(child.gameObject);
        }

        if (newForm.modelPrefab != null)
        {
            _currentModelInstance = Instantiate(newForm.modelPrefab, modelHolder);
        }
        else
        {
            // The old model is going, and the attack animations still need something to move.
            _currentModelInstance = new GameObject(newForm.formName);
            _currentModelInstance.transform.SetParent(modelHolder, false);
        }

        if (UIManager.Instance.InGameUI != null)
        {
            UIManager.Instance.InGameUI.UpdateWeaponInfo(newForm.formName, newForm.icon, -1, -1);
        }

        if (SaveManager.Instance != null && newForm != null)
        {
            SaveManager.Instance.Progress.CurrentWeaponFormID = newForm.formID;
        }

        if (formChangeSound)
        {
            AudioManager.Instance.PlaySFX(formChangeSound, 0.1f, 1f);
        }
    }

    private void HandleDeath()
    {
        StartCoroutine(RespawnRoutine());
    }

    /// <summary>
    /// Hides the boss bar, locks the player and hides the weapon model, then waits 1.5 s of scaled
    /// time before ReloadLevel. While the state is Boot, Update returns early and
    /// PlayerDamageHandler ignores hits, so the wait sees no movement or damage.
    /// </summary>
    private IEnumerator RespawnRoutine()
    {
        if (UIManager.Instance.BossHealthUI != null)
        {
            UIManager.Instance.BossHealthUI.Hide();
        }

        LockMovement(true);

        _isMovementLocked = true;

        if (_currentModelInstance) _currentModelInstance.SetActive(false);

        // Boot shows the Loading screen and makes the reload's Gameplay a change, which brings the HUD back.
        GameManager.Instance.SetState(GameState.Boot);

        yield return new WaitForSeconds(1.5f);

        GameManager.Instance.ReloadLevel();
    }
    #endregion
}
