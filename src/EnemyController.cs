/*
 * Drives a pooled enemy that navigates toward the player with a NavMeshAgent, attacks in timed
 * wind-up, strike and recovery phases, reacts to hits with knockback and a colour flash, and
 * returns itself to the pool after dying. OnObjectSpawn resets all per-life state each time the
 * pool hands the object out, and a one-frame-delayed coroutine then places the agent on the
 * NavMesh. Update is the per-frame state machine: knockback first, then aggro, then an attack in
 * progress, then either starting an attack or chasing. HealthComponent holds the hit points, and
 * its OnDeath event drives HandleDeath, which stops everything and schedules the return to the
 * pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(HealthComponent))]
public class EnemyController : MonoBehaviour, IPooledObject, IDamageable
{
    /// <summary>
    /// Distance at which an idle enemy starts chasing; once aggro is latched it is kept until the
    /// next spawn, so the player leaving this radius does not stop the chase.
    /// </summary>
    [SerializeField] private float detectionRadius = 12f;
    [SerializeField] private float moveSpeed = 3.5f;
    [SerializeField] private float rotationSpeed = 10f;
    /// <summary>
    /// Within this distance of the player the enemy stops and starts an attack instead of pathing.
    /// </summary>
    [SerializeField] private float stopDistance = 2f;
    
    [SerializeField] private float damage = 10f;
    [SerializeField] private float attackRadius = 1.5f;
    [SerializeField] private float pushForce = 5f;
    /// <summary>
    /// The three phases run back to back in AttackRoutine, so with the defaults one attack keeps
    /// _isAttacking set for 0.4 + 0.1 + 0.8 = 1.3 seconds.
    /// </summary>
    [SerializeField] private float windUpTime = 0.4f;
    [SerializeField] private float activeTime = 0.1f;
    [SerializeField] private float recoveryTime = 0.8f;

    /// <summary>
    /// Divides incoming knockback force: a force of 10 on mass 2 adds 5 units per second to
    /// _impactVelocity.
    /// </summary>
    [SerializeField] private float mass = 2f;
    /// <summary>
    /// Decay rate of knockback velocity, used as the per-frame Lerp factor impactDrag * deltaTime.
    /// </summary>
    [SerializeField] private float impactDrag = 5f;

    [Tooltip("Ссылка на дочерний объект (Меш), который будем анимировать.")]
    [SerializeField] private Transform weaponModel;
    [SerializeField] private Animator legAnimator;
    [SerializeField] private Renderer[] bodyRenderers;
    
    [SerializeField] private string selfPoolTag = "EnemyBasic";
    [SerializeField] private string projectileTag = "EnemyProjectile";
    [SerializeField] private string hitVFXTag = "HitSparks";
    [SerializeField] private string soulDropTag = "SoulOrb";
    /// <summary>
    /// Tint written into the renderers' property block for the short hit flash.
    /// </summary>
    private Color _flashColor = new Color(1f, 0.5f, 0.5f, 1f);

    [SerializeField] private EnemyAttackStyle attackStyle;

    [SerializeField] private AudioClip attackSound;
    [SerializeField] private AudioClip footstepSound;

    // Internal
    private NavMeshAgent _agent;
    private Collider _collider;
    private HealthComponent _health;
    private Transform _playerTarget;
    
    /// <summary>
    /// Accumulated knockback velocity; while its magnitude is above 0.2 it overrides chasing and
    /// attacking in Update.
    /// </summary>
    private Vector3 _impactVelocity;
    
    /// <summary>
    /// Rest pose of the weapon model captured once in Awake; attacks, interrupts and respawns all
    /// tween or snap back to it.
    /// </summary>
    private Vector3 _defaultLocalPos;
    private Quaternion _defaultLocalRot;
    
    // Состояния
    private bool _isAttacking;
    private bool _isDead;
    private bool _isAggroed;
    /// <summary>
    /// Handle of the running attack, so InterruptAttack can stop that one coroutine without
    /// touching flash or spawn coroutines.
    /// </summary>
    private Coroutine _attackRoutine;
    
    // Кэширование оптимизации
    private MaterialPropertyBlock _propBlock;
    private int _colorPropertyID;

    private void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _collider = GetComponent<Collider>();
        _health = GetComponent<HealthComponent>();
        
        _propBlock = new MaterialPropertyBlock();
        // Property ID for the shader colour the flash overrides, resolved once here so per-hit
        // calls skip the name lookup.
        _colorPropertyID = Shader.PropertyToID("_BaseColor");

        // Subscribed once in Awake rather than on each spawn, so a reused pooled enemy does not
        // gain duplicate death handlers.
        _health.OnDeath += HandleDeath;

        // Сохраняем изначальную локальную позицию сразу при инициализации префаба
        if (weaponModel != null)
        {
            _defaultLocalPos = weaponModel.localPosition;
            _defaultLocalRot = weaponModel.localRotation;
        }
    }

    /// <summary>
    /// Called by the pool each time this object is handed out; it must undo everything HandleDeath
    /// and the last life changed, since Awake does not run again for a reused object.
    /// </summary>
    public void OnObjectSpawn()
    {
        _isDead = false;
        _isAttacking = false;
        _isAggroed = false;
        
        _impactVelocity = Vector3.zero;

        if (_collider) _collider.enabled = true;
        
        // Убиваем твины и возвращаем модельке исходное состояние
        weaponModel.DOKill();
        weaponModel.localPosition = _defaultLocalPos;
        weaponModel.localRotation = _defaultLocalRot;
        weaponModel.localScale = Vector3.one;
        
        ResetColor();

        if (legAnimator) legAnimator.SetFloat("Speed", 0f);
        
        // Refills hit points; without it the reused enemy would start at zero health and
        // ApplyDamage would ignore every hit.
        _health.Init();

        if (_playerTarget == null)
        {
            PlayerController playerObj = FindFirstObjectByType<PlayerController>();
            if (playerObj) _playerTarget = playerObj.transform;
        }

        // The agent is switched off here and only re-enabled by InitializeAgentRoutine one frame
        // later, once the position has been matched to the NavMesh.
        _agent.enabled = false;
        _agent.speed = moveSpeed;

        StartCoroutine(InitializeAgentRoutine());
    }

    private IEnumerator InitializeAgentRoutine()
    {
        yield return null;

        NavMeshHit hit;
        // Looks for the closest NavMesh point within 5 units; on success the transform is moved
        // there and the agent is warped so its internal position matches.
        if (NavMesh.SamplePosition(transform.position, out hit, 5f, NavMesh.AllAreas))
        {
            transform.position = hit.position;
            _agent.enabled = true;
            _agent.Warp(hit.position);
        }
        else
        {
            // With no NavMesh nearby the agent is still enabled where it stands; Update's
            // isOnNavMesh checks then skip stopping and pathing for it.
            _agent.enabled = true;
        }
    }

    private void Update()
    {
        // Nothing runs after death or outside the Gameplay state, so chasing, attacks and
        // knockback decay all freeze there.
        if (_isDead || GameManager.Instance.CurrentState != GameState.Gameplay) return;

        // The player may not exist at spawn time, so the lookup is retried each frame until one is
        // found.
        if (_playerTarget == null)
        {
            PlayerController playerObj = FindFirstObjectByType<PlayerController>();
            if (playerObj) _playerTarget = playerObj.transform;
            else return;
        }

        // 1. Обработка физики отбрасывания
        if (_impactVelocity.magnitude > 0.2f)
        {
            // Knockback takes priority and returns early. Example at 60 fps with impactDrag 5: the
            // factor is about 0.083, so a speed of 5 falls to about 4.58 on the next frame and
            // keeps shrinking until it drops to 0.2.
            _agent.Move(_impactVelocity * Time.deltaTime);
            _impactVelocity = Vector3.Lerp(_impactVelocity, Vector3.zero, impactDrag * Time.deltaTime);
            
            if (legAnimator) legAnimator.SetFloat("Speed", 0f);
            return;
        }

        // --- ЛОГИКА АГРО ---
        float distanceToPlayer = Vector3.Distance(transform.position, _playerTarget.position);

        // Aggro is a one-way latch: it is set here or by TakeDamage and only cleared in
        // OnObjectSpawn.
        if (!_isAggroed)
        {
            if (distanceToPlayer <= detectionRadius)
            {
                _isAggroed = true;
            }
            else
            {
                // Idle enemies out of range halt their agent; the isStopped check avoids writing
                // the same value every frame.
                if (_agent.isOnNavMesh && !_agent.isStopped) _agent.isStopped = true;
                if (legAnimator) legAnimator.SetFloat("Speed", 0f);
                return; 
            }
        }

        // 2. Логика атаки
        if (_isAttacking)
        {
            // While an attack runs the enemy is pinned in place but keeps turning toward the
            // player, so the strike faces the player's current direction.
            if (_agent.isOnNavMesh)
            {
                _agent.isStopped = true;
                _agent.velocity = Vector3.zero;
            }
            RotateTowards(_playerTarget.position);
            if (legAnimator) legAnimator.SetFloat("Speed", 0f);
            return;
        }

        // Логика движения
        if (distanceToPlayer <= stopDistance)
        {
            if (_agent.isOnNavMesh)
            {
                _agent.isStopped = true;
                _agent.velocity = Vector3.zero;
            }
            if (legAnimator) legAnimator.SetFloat("Speed", 0f);
            // AttackRoutine sets _isAttacking on its first line before it yields, so the next
            // frame already takes the attack branch and no second routine starts.
            _attackRoutine = StartCoroutine(AttackRoutine());
        }
        else
        {
            if (_agent.isOnNavMesh)
            {
                _agent.isStopped = false;
                _agent.SetDestination(_playerTarget.position);

                if (legAnimator)
                {
                    // The agent's actual velocity, not moveSpeed, feeds the leg animation, so it
                    // tracks speeding up and slowing down.
                    float currentSpeed = _agent.velocity.magnitude;
                    legAnimator.SetFloat("Speed", currentSpeed);
                }
            }
        }
    }

    private void RotateTowards(Vector3 targetPos)
    {
        // Direction is flattened to the horizontal plane so the enemy only yaws; when the player
        // is straight above or below, the result is zero and the rotation is skipped, so
        // LookRotation never gets a zero vector.
        Vector3 direction = (targetPos - transform.position).normalized;
        direction.y = 0;

        if (direction != Vector3.zero)
        {
            Quaternion lookRotation = Quaternion.LookRotation(direction);
            // Slerp with rotationSpeed * deltaTime turns a fraction of the remaining angle each
            // frame, so turning eases out rather than running at a fixed rate.
            transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, rotationSpeed * Time.deltaTime);
        }
    }

    public void TakeDamage(float amount)
    {
        // The plain overload passes zero force, so it deals damage and flashes without any
        // knockback.
        TakeDamage(amount, transform.position, 0f);
    }

    public void TakeDamage(float amount, Vector3 sourcePosition, float knockbackForce)
    {
        if (_isDead) return;

        // Knockback pushes away from the source on the horizontal plane and stacks with any
        // velocity left over from earlier hits.
        if (knockbackForce > 0f)
        {
            Vector3 pushDir = (transform.position - sourcePosition).normalized;
            pushDir.y = 0;
            
            _impactVelocity += pushDir * (knockbackForce / mass);

            // Only forces above 8 cancel a running attack; weaker hits push the enemy but let the
            // strike finish.
            if (knockbackForce > 8f && _isAttacking)
            {
                InterruptAttack();
            }
        }

        // Being hit from outside detectionRadius still starts the chase.
        if (!_isAggroed) _isAggroed = true;

        // Damage is applied first; a lethal hit runs HandleDeath inside this call, before the
        // flash coroutine below is started.
        _health.ApplyDamage(amount);
        StartCoroutine(FlashRoutine());
        
        if (weaponModel)
        {
            weaponModel.DOShakeScale(0.2f, 0.1f, 10, 90, true);
        }
    }

    private IEnumerator AttackRoutine()
    {
        _isAttacking = true;

        // Wind-up pose per style; each tween lasts windUpTime, matching the wait that follows, and
        // a style with no case here only waits.
        switch (attackStyle)
        {
            case EnemyAttackStyle.MeleeStab:
                // The stab pulls the weapon 0.5 units back along local Z before thrusting to 1.2
                // units forward of rest.
                weaponModel.DOLocalMove(_defaultLocalPos + new Vector3(0, 0, -0.5f), windUpTime);
                break;
            case EnemyAttackStyle.MeleeSwing:
                weaponModel.DOLocalRotate(new Vector3(0, -60f, 0), windUpTime);
                break;
            case EnemyAttackStyle.MeleeSmash:
                weaponModel.DOLocalRotate(new Vector3(-45f, 0, 0), windUpTime);
                weaponModel.DOLocalMove(_defaultLocalPos + new Vector3(0, 0.5f, 0), windUpTime);
                break;
            case EnemyAttackStyle.RangedShoot:
                weaponModel.DOScale(Vector3.one * 0.8f, windUpTime);
                break;
        }

        yield return new WaitForSeconds(windUpTime);

        if (attackSound)
        {
            AudioManager.Instance.PlayWorldSFX(attackSound, transform.position, 0.1f, 1f);
        }

        // The hit is tested once, on the same frame the strike tween starts, so damage does not
        // wait for the weapon to reach its end pose.
        switch (attackStyle)
        {
            case EnemyAttackStyle.MeleeStab:
                weaponModel.DOLocalMove(_defaultLocalPos + new Vector3(0, 0, 1.2f), activeTime).SetEase(Ease.OutBack);
                CheckHitBox();
                break;
            case EnemyAttackStyle.MeleeSwing:
                weaponModel.DOLocalRotate(new Vector3(0, 60f, 0), activeTime).SetEase(Ease.OutQuad);
                CheckHitBox();
                break;
            case EnemyAttackStyle.MeleeSmash:
                weaponModel.DOLocalRotate(new Vector3(90f, 0, 0), activeTime).SetEase(Ease.InExpo);
                weaponModel.DOLocalMove(_defaultLocalPos, activeTime).SetEase(Ease.InExpo);
                CheckHitBox();
                break;
            case EnemyAttackStyle.RangedShoot:
                // The ranged style springs back from the 0.8 wind-up scale while the projectile is
                // spawned in the same frame.
                weaponModel.DOScale(Vector3.one, 0.1f).SetEase(Ease.OutElastic);
                FireProjectile();
                break;
        }

        yield return new WaitForSeconds(activeTime);

        // Плавный возврат к базовой позиции
        weaponModel.DOLocalMove(_defaultLocalPos, recoveryTime);
        weaponModel.DOLocalRotate(_defaultLocalRot.eulerAngles, recoveryTime);
        weaponModel.DOScale(Vector3.one, recoveryTime);

        yield return new WaitForSeconds(recoveryTime);
        // Only after recovery can Update start the next attack.
        _isAttacking = false;
    }

    private void CheckHitBox()
    {
        // The test sphere is pushed ahead by 70% of its radius: with attackRadius 1.5 its centre
        // sits 1.05 units forward, reaching 2.55 units in front and 0.45 behind.
        Vector3 center = transform.position + (transform.forward * (attackRadius * 0.7f));
        Collider[] hits = Physics.OverlapSphere(center, attackRadius);
        
        foreach (var hit in hits)
        {
            // Only colliders tagged Player are damaged, each with this enemy's position as the
            // knockback source.
            if (hit.CompareTag("Player")) 
            {
                IDamageable dmg = hit.GetComponent<IDamageable>();
                dmg?.TakeDamage(damage, transform.position, pushForce);
                
                if (!string.IsNullOrEmpty(hitVFXTag))
                {
                    ObjectPooler.Instance.SpawnFromPool(hitVFXTag, hit.transform.position + Vector3.up, Quaternion.identity);
                }
            }
        }
    }

    private void FireProjectile()
    {
        // Spawns one unit ahead of and one unit above the enemy, facing the way the enemy faces.
        Vector3 spawnPos = transform.position + transform.forward + Vector3.up;
        Quaternion rot = transform.rotation;
        
        GameObject proj = ObjectPooler.Instance.SpawnFromPool(projectileTag, spawnPos, rot);
        if (proj != null)
        {
            Projectile p = proj.GetComponent<Projectile>();
            p?.Setup(1f, true);
        }
    }

    private void InterruptAttack()
    {
        // Stops only the attack coroutine, then kills the mid-attack tweens and sends the weapon
        // home in 0.1 seconds instead of the normal recovery time.
        if (_attackRoutine != null) StopCoroutine(_attackRoutine);
        _isAttacking = false;
        weaponModel.DOKill();
        
        weaponModel.DOLocalMove(_defaultLocalPos, 0.1f);
        weaponModel.DOLocalRotate(_defaultLocalRot.eulerAngles, 0.1f);
        weaponModel.DOScale(Vector3.one, 0.1f);
    }

    private void HandleDeath()
    {
        // _isDead is set first, so Update and any further TakeDamage calls stop at their guards.
        _isDead = true;
        // isStopped is only written while the agent is active and enabled, before it is switched
        // off.
        if (_agent.isActiveAndEnabled) _agent.isStopped = true;
        _agent.enabled = false;
        if (_collider) _collider.enabled = false;
        
        // Stops every coroutine on this enemy, including attack, flash and a pending agent setup,
        // before the pool-return coroutine below is started.
        StopAllCoroutines();
        weaponModel.DOKill();

        if (!string.IsNullOrEmpty(soulDropTag))
        {
            ObjectPooler.Instance.SpawnFromPool(soulDropTag, transform.position + Vector3.up, Quaternion.identity);
        }

        // Tips the weapon over as a death pose; OnObjectSpawn restores it when the enemy is
        // reused.
        weaponModel.DOLocalRotate(new Vector3(90, 0, 0), 0.5f).SetEase(Ease.OutBounce);
        
        ResetColor();
        StartCoroutine(ReturnToPoolRoutine());
    }

    private IEnumerator ReturnToPoolRoutine()
    {
        // The 1.5-second wait lets the 0.5-second fall tween play out before the object is handed
        // back under selfPoolTag.
        yield return new WaitForSeconds(1.5f);
        ObjectPooler.Instance.ReturnToPool(gameObject, selfPoolTag);
    }

    private IEnumerator FlashRoutine()
    {
        // Only a null array is guarded; an empty one just loops zero times.
        if (bodyRenderers == null) yield break;

        // One shared property block overrides the colour on every body renderer without creating
        // material instances.
        _propBlock.SetColor(_colorPropertyID, _flashColor);
        foreach (var rend in bodyRenderers)
        {
            rend.SetPropertyBlock(_propBlock);
        }
        
        yield return new WaitForSeconds(0.15f);
        
        ResetColor();
    }

    private void ResetColor()
    {
        if (bodyRenderers == null) return;

        foreach (var rend in bodyRenderers)
        {
            // Passing null clears the override, so each renderer shows its material's own colour
            // again.
            rend.SetPropertyBlock(null);
        }
    }

    /// <summary>
    /// Editor gizmos: yellow for the aggro radius, red for the distance at which the enemy stops to
    /// attack.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, stopDistance);
    }
}
