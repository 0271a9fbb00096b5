/*
 * Zooms a Cinemachine follow camera with the mouse wheel. Awake seeds a target distance from the
 * CinemachineFollow offset's length, and each frame the scroll moves that target while the
 * offset's length eases toward it and its direction stays the same.
 */
using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.InputSystem;

/// <summary>
/// Контроллер Cinemachine камеры для имитации зума колесиком мыши.
/// </summary>
public class CameraController : MonoBehaviour
{
    [SerializeField] private float minZoom = 5f;
    [SerializeField] private float maxZoom = 15f;
    [SerializeField] private float zoomSpeed = 2f;
    [SerializeField] private float smoothSpeed = 10f;

    private CinemachineCamera _vcam;
    private CinemachineComponentBase _componentBase;
    private float _targetZoom;

    private void Awake()
    {
        _vcam = GetComponent<CinemachineCamera>();
        if (_vcam != null)
        {
            var follow = _vcam.GetComponent<CinemachineFollow>();
            if (follow != null)
            {
                // HandleZoom eases the offset's length toward _targetZoom, so the length seeds it.
                _targetZoom = follow.FollowOffset.magnitude;
            }
        }
    }

    private void Update()
    {
        HandleZoom();
    }

    private void HandleZoom()
    {
        // Управление Zoom (колёсико мыши)
        float scrollValue = Mouse.current.scroll.y.ReadValue();
        if (scrollValue != 0)
        {
            // Positive scroll shrinks the distance and pulls the camera in; for example, a value
            // of 120 with speed 2 and a 0.016 s frame removes 3.84 units before the clamp to
            // [minZoom, maxZoom].
            _targetZoom -= scrollValue * zoomSpeed * Time.deltaTime;
            _targetZoom = Mathf.Clamp(_targetZoom, minZoom, maxZoom);
        }

        var follow = _vcam.GetComponent<CinemachineFollow>();
        if (follow != null)
        {
            Vector3 currentOffset = follow.FollowOffset;
            Vector3 direction = currentOffset.normalized;
            float currentDistance = currentOffset.magnitude;
            
            // Each frame covers smoothSpeed times deltaTime of the gap: at 10 and 0.016 that is 16
            // percent, so a distance of 15 heading to 5 becomes 13.4.
            float smoothDistance = Mathf.Lerp(currentDistance, _targetZoom, smoothSpeed * Time.deltaTime);
            follow.FollowOffset = direction * smoothDistance;
        }
    }
}
