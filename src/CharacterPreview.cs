using UnityEngine;

/// <summary>
/// Shows one model instance under previewAnchor, replacing whatever was shown before.
/// </summary>
public class CharacterPreview : MonoBehaviour
{
    [SerializeField] private Transform previewAnchor;
    private GameObject _previewInstance;

    public void UpdatePreview(GameObject modelPrefab)
    {
        // 1. Clean up old preview
        if (_previewInstance != null) Destroy(_previewInstance);
        // A null prefab just clears the preview and leaves nothing shown.
        if (modelPrefab == null) return;

        // 2. Instantiate new preview
        _previewInstance = Instantiate(modelPrefab, previewAnchor);
        
        // 3. Zero out local transform so it faces "forward" inside the 3D scene
        _previewInstance.transform.localPosition = Vector3.zero;
        _previewInstance.transform.localRotation = Quaternion.Euler(0, 180, 0); // Face the camera

        // 4. Force UI Layer so it doesn't render into the void
        foreach (var rend in _previewInstance.GetComponentsInChildren<Renderer>())
        {
            // Only objects carrying a Renderer are moved to the layer; other children keep their
            // own layer.
            rend.gameObject.layer = LayerMask.NameToLayer("UI");
        }
    }
}
