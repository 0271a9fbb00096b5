/*
 * Swings a pair of doors open or shut with DOTween, rotating each around its local Y axis in
 * opposite directions from the angles recorded in Awake. One flag guards Open and Close so
 * repeated calls do nothing, and both play a sound; only opening also shakes the camera.
 */
using UnityEngine;
using DG.Tweening;
using Unity.Cinemachine;

public class Gate : MonoBehaviour
{
    [Tooltip("Угол открытия в градусах. Левая дверь повернется на -Angle, правая на +Angle (или наоборот).")]
    [SerializeField] private float openAngle = 90f;
    [SerializeField] private float duration = 2f;
    [SerializeField] private Ease easeType = Ease.OutBack;

    [SerializeField] private Transform leftDoor;
    [SerializeField] private Transform rightDoor;
    
    [SerializeField] private AudioClip moveSound;

    /// <summary>
    /// Flipped as soon as a move starts, not when its tween ends.
    /// </summary>
    private bool _isOpen = false;
    private Vector3 _leftClosedRot;
    private Vector3 _rightClosedRot;

    private void Awake()
    {
        // Запоминаем начальные локальные углы, чтобы вернуться в них при закрытии
        if (leftDoor) _leftClosedRot = leftDoor.localEulerAngles;
        if (rightDoor) _rightClosedRot = rightDoor.localEulerAngles;
    }

    [ContextMenu("Open")]
    public void Open()
    {
        if (_isOpen) return;
        _isOpen = true;

        PlaySound();
        ShakeCamera();

        // Левая дверь: Y - Angle
        if (leftDoor)
        {
            // Example: closed angles (0, 0, 0) and openAngle 90 give the left door (0, -90, 0) and
            // the right door (0, 90, 0).
            Vector3 targetRot = _leftClosedRot + new Vector3(0, -openAngle, 0);
            leftDoor.DOLocalRotate(targetRot, duration).SetEase(easeType);
        }

        // Правая дверь: Y + Angle
        if (rightDoor)
        {
            Vector3 targetRot = _rightClosedRot + new Vector3(0, openAngle, 0);
            rightDoor.DOLocalRotate(targetRot, duration).SetEase(easeType);
        }
    }

    [ContextMenu("Close")]
    public void Close()
    {
        if (!_isOpen) return;
        _isOpen = false;

        PlaySound();

        // Closing tweens back to the stored angles with a fixed InQuad ease rather than easeType.
        if (leftDoor) leftDoor.DOLocalRotate(_leftClosedRot, duration).SetEase(Ease.InQuad);
        if (rightDoor) rightDoor.DOLocalRotate(_rightClosedRot, duration).SetEase(Ease.InQuad);
    }

    private void PlaySound()
    {
        if (AudioManager.Instance != null && moveSound != null)
        {
            AudioManager.Instance.PlaySFX(moveSound, 0.1f, 1.0f);
        }
    }

    private void ShakeCamera()
    {
        // The impulse source is optional; without one on this object the gate opens with no camera
        // shake.
        CinemachineImpulseSource impulseSource = GetComponent<CinemachineImpulseSource>();
        if (impulseSource)
        {
            // Сотрясаем только один раз в начале движения
            impulseSource.GenerateImpulse(0.5f);
        }
    }
}
