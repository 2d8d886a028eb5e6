/*
 * Small factories that create an object, UI element, collider or component in one call and return
 * what they add, so callers can set fields on the result at once. The layer constants are the only
 * layer numbers the builders use, and Levels turns them into masks. Renderer, and Box through it,
 * assign Assets.DefaultMaterial, so they need Assets.Make to have set it first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small shapes the scene builders repeat: objects, UI pieces, colliders, particles, animators.
/// </summary>
public static class Build
{
    /// <summary>
    /// Layers are numbers 8 to 13; a mask is 1 shifted by one of them, e.g. 1 &lt;&lt; BallLayer is
    /// 512.
    /// </summary>
    public const int GroundLayer = 8, BallLayer = 9, HelperLayer = 10, ObstacleLayer = 11, TransparentLayer = 12, TriggerLayer = 13;

    public static GameObject Obj(string name, Transform parent = null, Vector3 position = default, Vector3 euler = default, bool active = true)
    {
        GameObject go = new GameObject(name);
        // SetParent with false keeps local values, so position and euler are relative to the
        // parent, or world values when parent is null.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.transform.localEulerAngles = euler;
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent = null, Vector3 position = default, Vector3 euler = default) where T : Component
    {
        return Obj(name, parent, position, euler).AddComponent<T>();
    }

    /// <summary>A UI object: position and size in screen pixels.</summary>
    public static GameObject UI(string name, Transform parent, float x, float y, float width = 200, float height = 100, bool active = true)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        RectTransform rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        // Sets the world position, not an anchored one, so x and y stay screen pixels whatever the
        // parent; a full-screen canvas sits at (540, 960).
        rt.position = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(width, height);
        go.SetActive(active);
        return go;
    }

    public static Text Text(string name, Transform parent, float x, float y, string text = "", bool active = true)
    {
        Text t = UI(name, parent, x, y, 400, 80, active).AddComponent<Text>();
        t.text = text;
        return t;
    }

    public static Image Image(string name, Transform parent, float x, float y, Sprite sprite = null, bool active = true)
    {
        Image image = UI(name, parent, x, y, 100, 100, active).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    public static Button Button(string name, Transform parent, float x, float y, params Action[] onClick)
    {
        Button button = UI(name, parent, x, y).AddComponent<Button>();
        // Each Action is wrapped because onClick takes a UnityAction; foreach gives every lambda
        // its own action.
        foreach (Action action in onClick) button.onClick.AddListener(() => action());
        return button;
    }

    public static ParticleSystem Particles(string name, Transform parent, Vector3 position = default)
    {
        return Add<ParticleSystem>(name, parent, position);
    }

    public static BoxCollider Box(string name, Transform parent, Vector3 position, Vector3 size, int layer = GroundLayer, string tag = "Untagged", bool trigger = false)
    {
        BoxCollider box = Add<BoxCollider>(name, parent, position);
        box.size = size;
        box.isTrigger = trigger;
        box.gameObject.layer = layer;
        box.tag = tag;
        // The box's renderer bounds equal the collider size.
        Renderer(box.gameObject, size);
        return box;
    }

    public static SphereCollider Sphere(string name, Transform parent, Vector3 position, float radius, int layer = TriggerLayer, bool trigger = true)
    {
        SphereCollider sphere = Add<SphereCollider>(name, parent, position);
        sphere.radius = radius;
        sphere.isTrigger = trigger;
        sphere.gameObject.layer = layer;
        return sphere;
    }

    public static MeshRenderer Renderer(GameObject go, Vector3 size)
    {
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        // No mesh filter is added here, so the bounds are given by hand, sized to the shape.
        renderer.localBounds = new Bounds(Vector3.zero, size);
        renderer.material = Assets.DefaultMaterial;
        return renderer;
    }

    public static Animator Animator(GameObject go, params string[] states)
    {
        Animator animator = go.AddComponent<Animator>();
        foreach (string state in states) animator.AddState(state, 1f);
        return animator;
    }

    public static T Asset<T>(Action<T> set = null) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        // The asset's name is its type name, e.g. "RewardsSO"; set runs before Engine.Validate, so
        // validation sees the filled fields.
        asset.name = typeof(T).Name;
        if (set != null) set(asset);
        Engine.Validate(asset);
        return asset;
    }

    public static Transform Point(string name, Transform parent, Vector3 position, Vector3 euler = default)
    {
        return Obj(name, parent, position, euler).transform;
    }
}
