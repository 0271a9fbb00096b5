/*
 * Updates the player HUD from values callers push in: health and stamina bars whose width grows
 * with their maximum, weapon name, icon and ammo, and the score. Health changes animate over
 * animationDuration, while stamina is set instantly.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour
{
    [SerializeField] private Slider healthSlider;
    [SerializeField] private RectTransform healthRectTransform;
    [SerializeField] private TextMeshProUGUI healthText;
    [SerializeField] private float widthMultiplier = 3f; //3 is a good size.

    [SerializeField] private Slider staminaSlider;
    [SerializeField] private RectTransform staminaRectTransform;

    [Header("Weapon & Items")]
    [SerializeField] private Image weaponIcon;
    [SerializeField] private TextMeshProUGUI weaponNameText;
    [SerializeField] private TextMeshProUGUI ammoText;
    [SerializeField] private TextMeshProUGUI scoreText;

    [Header("Settings")]
    [SerializeField] private float animationDuration = 0.2f;

    public void UpdateHealth(float current, float max)
    {
        if(healthRectTransform != null)
            healthRectTransform.sizeDelta = new Vector2(max * widthMultiplier, healthRectTransform.sizeDelta.y);
        
        if (healthSlider != null) {
            healthSlider.maxValue = max;
            // DOTween the value for a "ghost" effect
            healthSlider.DOValue(current, animationDuration);
        }
        
        if (healthText != null) {
            // Current is rounded up, so 12.3 shows as 13, while max is printed as passed.
            healthText.text = $"{Mathf.Ceil(current)} / {max}";
        }
    }

    public void UpdateStamina(float current, float max)
    {
        if (staminaRectTransform != null)
            staminaRectTransform.sizeDelta = new Vector2(max * widthMultiplier, staminaRectTransform.sizeDelta.y);

        if (staminaSlider != null) {
            staminaSlider.maxValue = max;
            staminaSlider.value = current; // Stamina usually needs to be responsive/instant
        }
    }

    public void UpdateWeaponInfo(string name, Sprite icon, int currentAmmo, int maxAmmo)
    {
        if (weaponNameText) weaponNameText.text = name;
        if (weaponIcon) weaponIcon.sprite = icon;
        
        // A negative maxAmmo shows "?" in place of counts and skips the usual format.
        if (maxAmmo < 0) {
            ammoText.text = "?"; // No limit form
            return;
        }
        ammoText.text = $"{currentAmmo} / {maxAmmo}";
    }

    public void UpdateScore(int score)
    {
        if (scoreText) scoreText.text = score.ToString();
    }
}
