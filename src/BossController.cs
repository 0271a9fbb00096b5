/*
 * Drives a boss that chases the player on a NavMesh and alternates between a smash and a spin,
 * resting after a set number of attacks. Once StartFight supplies a target, Update paths toward it
 * and, when the cooldown passes, ChooseAttack starts a coroutine. The _isAttacking and _isTired
 * flags keep Update idle until FinishAttack or ExhaustionRoutine clears them and sets the next
 * attack time. Damage goes through TakeDamage into HealthComponent, whose events refresh the boss
 * health bar and trigger HandleDeath, which stops coroutines and tweens, plays a fall and drops
 * the reward.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using DG.Tweening;
using Unity.Cinemachine;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(HealthComponent))]
public class BossController : MonoBehaviour, IDamageable
{
    [Header("Boss Settings")]
    [SerializeField] private string bossName = "The Grand Hammer";
    [SerializeField] private float maxHealth = 600f;
    [SerializeField] private float moveSpeed = 3.5f;
    [SerializeField] private float rotationSpeed = 8f;

    [Header("Attack: Hammer Smash")]
    [SerializeField] private int attacksBeforeTired = 3;
    [SerializeField] private float tiredDuration = 5f;
    [SerializeField] private float smashDamage = 30f;
    [SerializeField] private float smashRadius = 4.5f;
    [SerializeField] private float smashWindUp = 1f;

    [Header("Attack: Hammer Spin")]
    [SerializeField] private float spinDuration = 4f;
    [SerializeField] private float spinMoveSpeed = 5f;
    [SerializeField] private float spinDamage = 15f;
    [SerializeField] private float spinKnockback = 10f;
    [SerializeField] private int spinsCount = 5;

    [Header("Visuals (Injected)")]
    [SerializeField] private Transform modelHolder;
    [SerializeField] private Transform weaponPivot;
    [SerializeField] private Renderer[] bodyRenderers;
    [SerializeField] private float mass = 100f;
    /// <summary>
    /// Tint written to the _BaseColor shader property for a tenth of a second on each accepted hit.
    /// </summary>
    private Color _flashColor = new Color(1f, 0.5f, 0.5f, 1f);


    [Header("Rewards")]
    [SerializeField] private GameObject hammerPickupPrefab;

    private NavMeshAgent _agent;
    private HealthComponent _health;
    private CinemachineImpulseSource _impulse;
    private Transform _playerTarget;
    private bool _isActive = false;
    private bool _isDead = false;
    private bool _isAttacking = false;
    private bool _isTired = false;
    /// <summary>
    /// Counts attacks since the last rest; once it reaches attacksBeforeTired, the next
    /// ChooseAttack starts exhaustion instead of an attack.
    /// </summary>
    private int _attacksPerformed = 0;
    /// <summary>
    /// Time.time after which Update may choose an attack; StartFight, FinishAttack and
    /// ExhaustionRoutine each set it.
    /// </summary>
    private float _nextAttackTime;
    private MaterialPropertyBlock _propBlock;
    private int _colorPropertyID;

    private Vector3 _defaultWeaponRot;

    private void Awake()
    {
        _agent = GetComponent<NavMeshAgent>();
        _health = GetComponent<HealthComponent>();
        _impulse = GetComponent<CinemachineImpulseSource>();
        _propBlock = new MaterialPropertyBlock();
        _colorPropertyID = Shader.PropertyToID("_BaseColor");
        
        // Stored so the attacks and the rest can return the weapon to this starting pose.
        if (weaponPivot) _defaultWeaponRot = weaponPivot.localEulerAngles;
        
        // UpdateUI ignores the damage amount it receives and reads CurrentHealth from the
        // component instead.
        _health.OnDeath += HandleDeath;
        _health.OnDamageTaken += UpdateUI;
    }

    public void StartFight(Transform player)
    {
        _playerTarget = player;
        _isActive = true;
        _agent.speed = moveSpeed;
        _nextAttackTime = Time.time + 2f; // Даем игроку пару секунд полюбоваться и вступить

        // Показываем красивое UI здоровья босса
        if (UIManager.Instance.BossHealthUI)
        {
            UIManager.Instance.BossHealthUI.Show(bossName, maxHealth);
        }
    }

    private void Update()
    {
        if (!_isActive || _isDead || _playerTarget == null) return;

        // While tired, the agent is held stopped every frame, and no chasing or attack choice
        // happens.
        if (_isTired)
        {
            _agent.isStopped = true;
            return;
        }
        
        if (_isAttacking) return;

        float distance = Vector3.Distance(transform.position, _playerTarget.position);

        // Поведение преследования
        _agent.isStopped = false;
        _agent.speed = moveSpeed;
        _agent.SetDestination(_playerTarget.position);

        // Логика атаки
        if (Time.time >= _nextAttackTime)
        {
            // StartCoroutine runs each routine up to its first yield at once, so _isAttacking or
            // _isTired is already set before the next Update and no second attack starts.
            ChooseAttack(distance);
        }
    }

    private void ChooseAttack(float distance)
    {
        // This turn becomes a rest, and the rest clears the counter when it ends.
        if (_attacksPerformed >= attacksBeforeTired)
        {
            StartCoroutine(ExhaustionRoutine());
            return;
        }

        // Выбор атаки
        if (distance > 6f || Random.value > 0.5f)
        {
            // Beyond 6 units the spin is always chosen; closer in, Random.value picks either
            // attack with roughly even odds.
            StartCoroutine(SpinAttackRoutine());
        }
        else
        {
            StartCoroutine(SmashAttackRoutine());
        }
    }

    #region Attack Routines

    private IEnumerator SmashAttackRoutine()
    {
        _isAttacking = true;
        _agent.isStopped = true;
        _agent.velocity = Vector3.zero;

        // Разворот к игроку перед ударом
        RotateTowards(_playerTarget.position, 0.5f);

        // Замах молотком (визуально через DOTween)
        weaponPivot.DOLocalRotate(new Vector3(-70f, 0, 0), smashWindUp).SetEase(Ease.OutSine);
        // The wait equals the wind-up tween's length, so the downswing starts as the raise ends.
        yield return new WaitForSeconds(smashWindUp);

        // ХЛОП (удар)
        weaponPivot.DOLocalRotate(new Vector3(80f, 0, 0), 0.15f).SetEase(Ease.InExpo);
        yield return new WaitForSeconds(0.15f);

        // Воздействие
        if (_impulse) _impulse.GenerateImpulse(2.5f);

        // Спавн пыли (используем существующий VFX)
        ObjectPooler.Instance.SpawnFromPool("HammerImpactVFX", transform.position + transform.forward * 3f, Quaternion.identity);

        // Зона поражения
        Collider[] hits = Physics.OverlapSphere(transform.position + transform.forward * 3f, smashRadius);
        // The sphere is centred 3 units ahead of the boss, where the dust spawns; only colliders
        // tagged Player that carry an IDamageable take smashDamage, with a knockback of 25.
        foreach (var hit in hits)
        {
            if (hit.CompareTag("Player"))
            {
                if (hit.GetComponent<IDamageable>() is IDamageable dmg)
                    dmg.TakeDamage(smashDamage, transform.position, 25f);
            }
        }

        // Возврат хватки
        yield return new WaitForSeconds(1f);
        // FinishAttack does not wait for this 0.5 s return, but the 1.5 s cooldown it sets keeps
        // the next attack from starting before the return ends.
        weaponPivot.DOLocalRotate(_defaultWeaponRot, 0.5f);
        
        FinishAttack();
    }

    private IEnumerator SpinAttackRoutine()
    {
        _isAttacking = true;
        _agent.isStopped = false;
        // The agent keeps moving at spinMoveSpeed during the spin; Update puts moveSpeed back once
        // chasing resumes.
        _agent.speed = spinMoveSpeed;

        // Визуальное вращение молотка
        weaponPivot.DOLocalRotate(new Vector3(0, 360 * spinsCount, 0), spinDuration, RotateMode.FastBeyond360).SetEase(Ease.Linear);

        // The timer advances by frame time, so with a spinDuration of 4 and a 0.2 s tick the
        // hitbox is checked about 20 times.
        float timer = 0f;
        float damageTickRate = 0.2f;
        float nextDamageTime = 0f;

        while (timer < spinDuration)
        {
            if (_isDead) break;

            // Идем за игроком
            if (_playerTarget != null)
            {
                _agent.SetDestination(_playerTarget.position);
            }

            // Постоянная нанос урона по хитбоксу (упрощенно через OverlapSphere)
            if (timer >= nextDamageTime)
            {
                CheckSpinHitbox();
                // The next tick is counted from the current timer, so a long frame delays later
                // ticks instead of bunching them together.
                nextDamageTime = timer + damageTickRate;
            }

            timer += Time.deltaTime;
            yield return null;
        }

        // Остановка вращения
        _agent.velocity = Vector3.zero;
        _agent.isStopped = true;
        
        // Легкое головокружение (тряска после спина)
        modelHolder.DOShakeRotation(1f, 10f, 10, 90f);
        yield return new WaitForSeconds(1f);

        weaponPivot.localEulerAngles = _defaultWeaponRot;
        FinishAttack();
    }

    private void CheckSpinHitbox()
    {
        // Unlike the smash, this sphere is centred on the boss itself and uses smashRadius, so
        // each tick can hit the player again for spinDamage.
        Collider[] hits = Physics.OverlapSphere(transform.position, smashRadius);
        foreach (var hit in hits)
        {
            if (hit.CompareTag("Player"))
            {
                if (hit.GetComponent<IDamageable>() is IDamageable dmg)
                    dmg.TakeDamage(spinDamage, transform.position, spinKnockback);
            }
        }
    }

    private void FinishAttack()
    {
        _isAttacking = false;
        _attacksPerformed++;
        _nextAttackTime = Time.time + 1.5f; // Передышка после удара
    }

    /// <summary>
    /// The rest lasts tiredDuration plus 0.5 s for the pose to recover; with 5 s that comes to 5.5
    /// s, and then another second passes before the next attack.
    /// </summary>
    private IEnumerator ExhaustionRoutine()
    {
        _isTired = true;
        _agent.isStopped = true;
        
        // Опускает молот, сдувается
        weaponPivot.DOLocalRotate(new Vector3(45f, 0, 0), 0.5f);
        modelHolder.DOLocalRotate(new Vector3(20f, 0, 0), 0.5f);

        yield return new WaitForSeconds(tiredDuration);

        weaponPivot.DOLocalRotate(_defaultWeaponRot, 0.5f);
        modelHolder.DOLocalRotate(Vector3.zero, 0.5f);
        
        yield return new WaitForSeconds(0.5f);

        // The counter is cleared only here, so with attacksBeforeTired at 3, every fourth
        // ChooseAttack call is a rest.
        _attacksPerformed = 0;
        _isTired = false;
        _nextAttackTime = Time.time + 1f;
    }

    #endregion

    #region Damage & Death

    private void HandleDeath()
    {
        _isDead = true;
        _isActive = false;
        
        if (_agent.isActiveAndEnabled) _agent.isStopped = true;
        _agent.enabled = false;
        GetComponent<Collider>().enabled = false;

        // Coroutines and the weapon and model tweens are cleared before the fall tween starts, so
        // a running attack or rest pose cannot override it.
        StopAllCoroutines();
        modelHolder.DOKill();
        weaponPivot.DOKill();

        if (UIManager.Instance.BossHealthUI)
            UIManager.Instance.BossHealthUI.Hide();

        // Смерть: упал навзничь
        modelHolder.DOLocalRotate(new Vector3(90f, 0, 0), 1.5f).SetEase(Ease.OutBounce);

        // Дроп награды (молот)
        if (hammerPickupPrefab != null)
        {
            Instantiate(hammerPickupPrefab, transform.position + Vector3.up, Quaternion.identity);
        }
    }

    /// <summary>
    /// Forwards to the full overload with the boss's own position and no knockback.
    /// </summary>
    public void TakeDamage(float amount)
    {
        TakeDamage(amount, transform.position, 0f);
    }

    public void TakeDamage(float amount, Vector3 sourcePosition, float knockbackForce)
    {
        if (!_isActive || _isDead) return;

        _health.ApplyDamage(amount);
        
        // Мигание
        StartCoroutine(FlashRoutine());
    }

    private void UpdateUI(float amount)
    {
        if (UIManager.Instance.BossHealthUI)
            UIManager.Instance.BossHealthUI.UpdateHealth(_health.CurrentHealth);
    }

    #endregion

    private void RotateTowards(Vector3 target, float duration)
    {
        Vector3 dir = (target - transform.position).normalized;
        dir.y = 0;
        // Zeroing y keeps the boss upright; if the target is straight above or below, the
        // direction becomes zero and no rotation starts.
        if (dir != Vector3.zero)
        {
            Quaternion targetRot = Quaternion.LookRotation(dir);
            transform.DORotateQuaternion(targetRot, duration);
        }
    }

    private IEnumerator FlashRoutine()
    {
        if (bodyRenderers == null) yield break;
        
        _propBlock.SetColor(_colorPropertyID, _flashColor);
        foreach (var r in bodyRenderers) r.SetPropertyBlock(_propBlock);
        
        yield return new WaitForSeconds(0.1f);
        
        // A null block clears the override, and the renderers go back to their material colours.
        foreach (var r in bodyRenderers) r.SetPropertyBlock(null);
    }
}
