using UnityEngine;

/// <summary>
/// What the gameplay scene holds, made in code: a camera looking down, the ground and the player, each object
/// filled in as the inspector would before it wakes.
/// </summary>
public abstract class LevelTest : GameTest
{
    protected const int InteractableMask = 1 << 8;
    protected PlayerController Player;
    protected Camera MainCamera;

    /// <summary>An inactive object: its fields are set first, and it wakes on Activate, as a scene object does.</summary>
    protected static GameObject Make(string name, Vector3 position = default, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    protected static T Activate<T>(T component) where T : Component
    {
        component.gameObject.SetActive(true);
        return component;
    }

    protected static WeaponFormSO Form(string id, WeaponAnimationType animation, float damage = 1f)
    {
        var form = ScriptableObject.CreateInstance<WeaponFormSO>();
        form.formID = id;
        form.formName = id;
        form.animationType = animation;
        form.damageMultiplier = damage;
        var model = new GameObject(id + "Model");
        model.AddComponent<MeshRenderer>();
        form.modelPrefab = model;
        return form;
    }

    /// <summary>Boots into the gameplay scene and builds it; the player stands at the origin with the given form.</summary>
    protected PlayerController BuildLevel(WeaponFormSO form = null, params WeaponFormSO[] allForms)
    {
        Boot("Gameplay");
        return FillScene(form, allForms);
    }

    /// <summary>The objects a load of the gameplay scene brings.</summary>
    protected PlayerController FillScene(WeaponFormSO form = null, params WeaponFormSO[] allForms)
    {
        GameObject cam = Make("Main Camera", new Vector3(0, 10, -10));
        cam.tag = "MainCamera";
        cam.transform.rotation = Quaternion.Euler(45, 0, 0);
        MainCamera = Activate(cam.AddComponent<Camera>());

        GameObject ground = Make("Ground", new Vector3(0, -0.5f, 0));
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        ground.SetActive(true);

        GameObject player = Make("Player");
        player.tag = "Player";
        player.layer = LayerMask.NameToLayer("Player");
        Transform holder = Make("ModelHolder", Vector3.zero, player.transform).transform;
        holder.gameObject.SetActive(true);
        Player = player.AddComponent<PlayerController>();
        player.GetComponent<CharacterController>().center = new Vector3(0, 1, 0);
        player.AddComponent<PlayerDamageHandler>();
        Set(Player, "modelHolder", holder);
        Set(Player, "currentForm", form);
        Set(Player, "allForms", allForms);
        Set(Player, "groundMask", (LayerMask)1);
        Set(Player, "enemyMask", (LayerMask)1);
        Set(Player, "interactableMask", (LayerMask)InteractableMask);
        Activate(Player);
        Frames();
        return Player;
    }
}
