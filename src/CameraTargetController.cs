using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Контроллер невидимой точки, к которой приклеена камера.
/// Смещает точку в сторону курсора мыши, позволяя камере заглядывать вперед.
/// </summary>
public class CameraTargetController : MonoBehaviour
{
    [SerializeField] private Transform playerTransform;
    [SerializeField] private float maxOffset = 3f; // Максимальное расстояние от игрока, на которое уезжает камера
    [SerializeField] private float smoothSpeed = 5f; // Плавность доезда точки
    [SerializeField] private bool showDebugGizmos = true;

    private Vector3 _targetPos;
    private Camera _mainCamera;

    private void Start()
    {
        _mainCamera = Camera.main;
        
        // Автопоиск игрока, если не назначен
        if (playerTransform == null)
        {
            // Runs only once, in Start; a player spawned later is not found, and LateUpdate then
            // does nothing.
            var player = FindFirstObjectByType<PlayerController>();
            if (player != null)
            {
                playerTransform = player.transform;
            }
        }
        
        if (playerTransform != null)
        {
            // Snaps to the player at once so the camera does not glide in from the origin.
            transform.position = playerTransform.position;
        }
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate so that it follows the player's position after the player has moved
        // this frame.
        if (playerTransform == null) return;

        // Гарантируем наличие камеры
        if (_mainCamera == null)
        {
            _mainCamera = Camera.main;
        }

        Vector2 mousePos = Mouse.current.position.ReadValue();
        
        // Переводим экранные координаты в нормализованные [-1, 1] относительно центра экрана
        Vector3 viewportPoint = _mainCamera.ScreenToViewportPoint(mousePos);
        // Maps the viewport range 0 to 1 onto -1 to 1; for example a viewport x of 0.75 gives 0.5.
        float normalX = (viewportPoint.x - 0.5f) * 2f;
        float normalY = (viewportPoint.y - 0.5f) * 2f;
        
        // Ограничиваем, вдруг мышь уходит за экран
        normalX = Mathf.Clamp(normalX, -1f, 1f);
        // Viewport coordinates leave the 0 to 1 range when the cursor is off screen.
        normalY = Mathf.Clamp(normalY, -1f, 1f);

        // Направление на мышь в мировом пространстве (относительно статической камеры)
        Vector3 directionToMouse = new Vector3(normalX, 0, normalY) * maxOffset;
        
        _targetPos = playerTransform.position + directionToMouse;

        // Exponential easing that depends on the frame rate; smoothSpeed * deltaTime above 1 (a
        // very long frame) is clamped by Lerp and snaps straight to the target.
        transform.position = Vector3.Lerp(transform.position, _targetPos, smoothSpeed * Time.deltaTime);
    }

    private void OnDrawGizmos()
    {
        if (showDebugGizmos)
        {
            // Визуализация фокусной точки
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, 0.5f);
            if (playerTransform != null)
            {
                Gizmos.color = new Color(1, 1, 0, 0.3f);
                Gizmos.DrawLine(playerTransform.position, transform.position);
            }
        }
    }
}
