/*
 * Lets the player spend souls to raise health, stamina or strength levels. On enable it finds the
 * player and redraws the texts and button states. Each upgrade button passes the matching level
 * field by reference, and UpgradeStat charges the cost from saved progress, raises the level,
 * reapplies stats, saves and redraws. Close returns to Gameplay.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LevelUpUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI soulCountText, hpInfoText, staminaInfoText, strInfoText;
    [SerializeField] private Button upgradeHPButton, upgradeStaminaButton, upgradeStrButton, closeButton;

    private PlayerController _player;

    private void OnEnable()
    {
        _player = FindFirstObjectByType<PlayerController>();
        UpdateUI();
    }

    private void Start()
    {
        // The lambdas read _player only when clicked, so they act on whichever player OnEnable
        // found most recently.
        upgradeHPButton.onClick.AddListener(() => UpgradeStat(ref _player.Stats.healthLevel));
        upgradeStaminaButton.onClick.AddListener(() => UpgradeStat(ref _player.Stats.staminaLevel));
        upgradeStrButton.onClick.AddListener(() => UpgradeStat(ref _player.Stats.strengthLevel));
        closeButton.onClick.AddListener(() => GameManager.Instance.SetState(GameState.Gameplay));
    }

    private void UpgradeStat(ref int statLevel)
    {
        int cost = _player.Stats.GetUpgradeCost(statLevel);
        // Without enough souls the click does nothing; UpdateUI also disables each button under
        // this same comparison.
        if (SaveManager.Instance.Progress.SoulsCollected >= cost)
        {
            SaveManager.Instance.Progress.SoulsCollected -= cost;
            statLevel++;
            _player.Stats.Init(); // Apply multipliers immediately
            SaveManager.Instance.SaveProgress();
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        soulCountText.text = $"Souls: {SaveManager.Instance.Progress.SoulsCollected}";
        PlayerStats s = _player.Stats;
        hpInfoText.text = $"HP: {s.GetMaxHealth()} (Cost: {s.GetUpgradeCost(s.healthLevel)})";
        staminaInfoText.text = $"Stamina: {s.GetMaxStamina()} (Cost: {s.GetUpgradeCost(s.staminaLevel)})";
        strInfoText.text = $"Damage: x{s.GetDamageMultiplier()} (Cost: {s.GetUpgradeCost(s.strengthLevel)})";

        upgradeHPButton.interactable = SaveManager.Instance.Progress.SoulsCollected >= s.GetUpgradeCost(s.healthLevel);
        upgradeStaminaButton.interactable = SaveManager.Instance.Progress.SoulsCollected >= s.GetUpgradeCost(s.staminaLevel);
        upgradeStrButton.interactable = SaveManager.Instance.Progress.SoulsCollected >= s.GetUpgradeCost(s.strengthLevel);
    }
}
