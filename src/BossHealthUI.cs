/*
 * Drives a boss health bar. Show sets the name, the slider range and the stored maximum, then
 * fades the bar in from zero. UpdateHealth tweens the slider and rewrites the "current / max"
 * label, and Hide fades out and deactivates the object. Show must run first, because the label
 * takes its maximum from _maxHealth.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class BossHealthUI : MonoBehaviour
{
    [SerializeField] private Slider healthSlider;
    [SerializeField] private TextMeshProUGUI bossNameText;
    [SerializeField] private TextMeshProUGUI healthNumbersText;
    [SerializeField] private CanvasGroup canvasGroup;

    private float _maxHealth;

    public void Show(string bossName, float maxHealth)
    {
        _maxHealth = maxHealth;

        if (bossNameText) bossNameText.text = LocalizationManager.GetTranslate(bossName);
        
        if (healthSlider) {
            healthSlider.maxValue = maxHealth;
            healthSlider.value = maxHealth;
        }

        UpdateNumbersText(maxHealth);

        // A fade-out from Hide still running would fight the fade-in and then deactivate the bar.
        canvasGroup.DOKill();
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, 1f);
        gameObject.SetActive(true);
    }

    public void UpdateHealth(float current)
    {
        if (healthSlider)
        {
            // Stopping the running tween makes quick successive hits retarget from the slider's
            // present value rather than compete with an older tween.
            healthSlider.DOKill();
            healthSlider.DOValue(current, 0.3f);
        }
        UpdateNumbersText(current);
    }

    private void UpdateNumbersText(float current)
    {
        if (healthNumbersText)
        {
            // Rounds up and clamps at zero: 0.4 health reads 1, and -3.2 reads 0 rather than -3.
            int currentHpInt = Mathf.Max(0, Mathf.CeilToInt(current));
            int maxHpInt = Mathf.CeilToInt(_maxHealth);
            healthNumbersText.text = $"{currentHpInt} / {maxHpInt}";
        }
    }

    public void Hide()
    {
        canvasGroup.DOFade(0f, 1f).OnComplete(() => gameObject.SetActive(false));
    }
}
