using System.Collections.Generic;
using GarsaLin.GridInventorySystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene as the program builds it (GameScene.Build: canvas, EventSystem, camera,
/// UIManager, the amount selector, the player...), joined by the package's parts a test needs:
/// one inventory of 50 px cells whose top-left corner is at screen (100, 900), an equipment slot
/// at SlotPoint taking "Helmet" items, the item options panel, and a library under Resources.
/// Those parts are built inactive, so a test can set fields before Start activates them.
/// </summary>
public sealed class InventoryScene
{
    public const float Cell = 50f, Left = 100f, Top = 900f;

    /// <summary>The slot's centre: off the grid, the selector and the actors' colliders.</summary>
    public static readonly Vector3 SlotPoint = new Vector3(1100f, 250f, 0f);

    public readonly GridInventory Inventory;
    public readonly GridInventoryEquipmentSlot Slot;
    public readonly GridInventoryItemOptions Options;
    public readonly GridInventoryAmountSelector Selector;
    public readonly GridInventoryLibrary Library;
    // Box 1x1 (stack 5), Bar 2x1, Helmet 1x1 tagged Helmet and Armor.
    public readonly GridInventoryItem Box, Bar, Helmet;
    readonly List<GameObject> _Parts = new List<GameObject>();

    public InventoryScene(int columns = 6, int slots = 24)
    {
        Box = Prefab("Box", 1, 1, 5);
        Bar = Prefab("Bar", 2, 1, 1);
        Helmet = Prefab("Helmet", 1, 1, 1, "Helmet", "Armor");
        Library = ScriptableObject.CreateInstance<GridInventoryLibrary>();
        GameScene.Set(Library, "_itemPrefabs", new List<GridInventoryItem> { Box, Bar, Helmet });
        Host.RegisterResource("GridInventoryLibrary", Library);

        GameScene.Build();
        Selector = GameScene.AmountSelector.GetComponentInParent<GridInventoryAmountSelector>();
        // The parts go on a panel over the game's canvas, last so the pointer finds them first.
        RectTransform rt = Ui("Package", UIManager.Instance.UICanvasTrans, 0f, 0f, 0f, 0f, Vector2.zero);
        rt.anchorMax = Vector2.one;
        Part(rt.gameObject);

        RectTransform grid = Ui("Inventory", rt, Left, Top, columns * Cell, Mathf.CeilToInt((float)slots / columns) * Cell, new Vector2(0f, 1f));
        Inventory = grid.gameObject.AddComponent<GridInventory>();
        GameScene.Set(Inventory, "_id", "Bag");
        GameScene.Set(Inventory, "_columns", columns);
        GameScene.Set(Inventory, "_slots", slots);
        GameScene.Set(Inventory, "_cellSize", Cell);
        GameScene.Set(Inventory, "_anchor", GridInventory.Anchor.Left);

        RectTransform slot = Ui("Slot", rt, SlotPoint.x, SlotPoint.y, 100f, 100f, new Vector2(0.5f, 0.5f));
        RectTransform center = Ui("Center", slot, 50f, 50f, 0f, 0f, new Vector2(0.5f, 0.5f));
        Image highlight = Ui("Highlight", slot, 50f, 50f, 100f, 100f, new Vector2(0.5f, 0.5f)).gameObject.AddComponent<Image>();
        Slot = slot.gameObject.AddComponent<GridInventoryEquipmentSlot>();
        GameScene.Set(Slot, "_itemCenter", center);
        GameScene.Set(Slot, "_highlightImage", highlight);
        GameScene.Set(Slot, "_tags", new[] { "helmet" });

        RectTransform options = Ui("Options", rt, 0f, 0f, 0f, 0f, Vector2.zero);
        RectTransform panel = Ui("OptionsPanel", options, 0f, 0f, 160f, 120f, new Vector2(0f, 1f));
        panel.gameObject.AddComponent<Image>();
        Options = options.gameObject.AddComponent<GridInventoryItemOptions>();
        GameScene.Set(Options, "_container", panel);
        GameScene.Set(Options, "_buttonTemplate", Button("Template", panel, 80f, -20f));
    }

    /// <summary>The screen point at the middle of cell (x, y).</summary>
    public static Vector3 CellPoint(float x, float y) => new Vector3(Left + (x + 0.5f) * Cell, Top - (y + 0.5f) * Cell, 0f);

    /// <summary>Activates the added parts and runs the scene's first frame.</summary>
    public void Start()
    {
        foreach (GameObject part in _Parts)
        {
            part.SetActive(true);
        }
        Host.Frame();
    }

    /// <summary>Adds a component on a new scene root, before Start wakes it.</summary>
    public T Add<T>(string name) where T : Component => Part(new GameObject(name)).AddComponent<T>();

    /// <summary>An item prefab: root anchored at its top-left corner, child 0 the image, then its amount text.</summary>
    public static GridInventoryItem Prefab(string id, int w, int h, int maxStack, params string[] tags)
    {
        var go = new GameObject(id, typeof(RectTransform));
        Host.MakeAsset(go);
        var rt = (RectTransform)go.transform;
        rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
        Ui("Icon", rt, 0f, 0f, w * Cell, h * Cell, new Vector2(0f, 1f)).gameObject.AddComponent<Image>();
        GridInventoryItem item = go.AddComponent<GridInventoryItem>();
        GameScene.Set(item, "_id", id);
        GameScene.Set(item, "_width", w);
        GameScene.Set(item, "_height", h);
        GameScene.Set(item, "_maxStack", maxStack);
        GameScene.Set(item, "_tags", tags);
        GameScene.Set(item, "_defaultColor", Color.white);
        GameScene.Set(item, "_amountText", Text("Amount", rt));
        return item;
    }

    /// <summary>A pointer drag: press at from, move there over frames, wait for the item to follow, release.</summary>
    public static void Drag(Vector3 from, Vector3 to, bool rotate = false)
    {
        Input.SetMousePosition(from);
        Input.SetMouseButton(0, true);
        Host.Frame();
        for (int i = 1; i <= 10; i++)
        {
            Input.SetMousePosition(Vector3.Lerp(from, to, i / 10f));
            Host.Frame();
            if (rotate && i == 5)
            {
                Input.SetMouseButton(1, true);
                Host.Frame();
                Input.SetMouseButton(1, false);
            }
        }
        Host.Run(1f);
        Input.SetMouseButton(0, false);
        Host.Run(0.5f);
    }

    /// <summary>A click: press and release at one point.</summary>
    public static void Click(Vector3 at)
    {
        Input.SetMousePosition(at);
        Input.SetMouseButton(0, true);
        Host.Frame();
        Input.SetMouseButton(0, false);
        Host.Run(0.1f);
    }

    /// <summary>Presses the active button of that name under root, as the host's click does.</summary>
    public static void Press(Component root, string name)
    {
        foreach (Button b in root.GetComponentsInChildren<Button>())
        {
            if (b.name == name)
            {
                b.onClick.Invoke();
                Host.Run(0.1f);
                return;
            }
        }
        throw new KeyNotFoundException(name);
    }

    GameObject Part(GameObject go)
    {
        go.SetActive(false);
        _Parts.Add(go);
        return go;
    }

    // Anchored at the parent's bottom-left corner (top-left for a top-left pivot's parent), so x and y are pixels from it.
    static RectTransform Ui(string name, Transform parent, float x, float y, float w, float h, Vector2 pivot)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = rt.anchorMax = parent is RectTransform p && p.pivot == new Vector2(0f, 1f) ? new Vector2(0f, 1f) : Vector2.zero;
        rt.pivot = pivot;
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    static TextMeshProUGUI Text(string name, Transform parent)
    {
        TextMeshProUGUI t = Ui(name, parent, 0f, 0f, 100f, 30f, new Vector2(0.5f, 0.5f)).gameObject.AddComponent<TextMeshProUGUI>();
        t.raycastTarget = false;
        return t;
    }

    static Button Button(string name, Transform parent, float x, float y)
    {
        RectTransform rt = Ui(name, parent, x, y, 160f, 40f, new Vector2(0.5f, 0.5f));
        rt.gameObject.AddComponent<Image>();
        Text("Label", rt);
        return rt.gameObject.AddComponent<Button>();
    }
}
