using System.Collections.Generic;
using System.Linq;
using GarsaLin.GridInventorySystem;
using GarsaLin.GridInventorySystem.Demo;
using UnityEngine;
using Xunit;
using static InventoryScene;
using Rotation = GarsaLin.GridInventorySystem.GridInventoryItem.Rotation;

/// <summary>The grid inventory package, run from its calls and demo components in the game's scene.</summary>
public class InventoryTests : SceneTest
{
    static GridInventoryItem Put(GridInventory inventory, GridInventoryItem prefab, int x, int y, int amount = 1)
    {
        GridInventoryItem item = Object.Instantiate(prefab);
        item.SetAmount(amount);
        Assert.True(GridInventory.Add(inventory, item, x, y, true, Rotation.Normal));
        return item;
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.1f, expected + " != " + actual);

    void NoErrors() => Assert.DoesNotContain(Logged, l => l.StartsWith("Error"));

    // A pointer drag moves an item to a free cell and snaps it there; a right click on the way rotates it.
    [Fact]
    public void DragMovesAndRotatesAnItem()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem bar = Put(s.Inventory, s.Bar, 0, 0);
        Drag(CellPoint(0, 0), CellPoint(3, 2));
        Assert.Equal(new Vector2Int(3, 2), GridInventory.GetItemCoordinates(bar));
        Assert.Equal(new Vector2(150f, -100f), bar.rectTransform.anchoredPosition);
        Assert.True(GridInventory.CanItemBePlacedInCoordinates(s.Inventory, Vector2Int.zero, 2, 1));
        // Only the turned bar fits in the last column.
        Drag(CellPoint(3, 2), CellPoint(5, 0), rotate: true);
        Assert.Equal((new Vector2Int(5, 0), Rotation.Rotated), (GridInventory.GetItemCoordinates(bar), bar.rotation));
        Assert.Same(bar, GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(5, 1)));
        NoErrors();
    }

    // Bind on an empty inventory takes the storage's size and restores its items; the bound
    // inventory's changes go to the storage; Unbind leaves an empty grid but keeps the storage.
    [Fact]
    public void BindRestoresAStorage()
    {
        var s = new InventoryScene();
        var storage = s.Add<GridInventoryStorage>("Storage");
        GameScene.Set(storage, "_id", "Save");
        GameScene.Set(storage, "_columns", 4);
        GameScene.Set(storage, "_slots", 8);
        s.Start();
        Assert.True(storage.Add("Box", 3));
        Assert.True(storage.Add("Bar", 1, 0, 1, true));
        GridInventory.Bind(s.Inventory, GridInventoryStorage.GetStorage("Save"));
        Assert.Equal((4, 2), (s.Inventory.gridWidth, s.Inventory.gridHeight));
        GridInventoryItem box = GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(0, 0));
        GridInventoryItem bar = GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(1, 1));
        Assert.Equal(("Box", 3), (box.id, box.amount));
        Assert.Equal(("Bar", Rotation.Rotated), (bar.id, bar.rotation));
        GridInventory.Remove(bar, true);
        Put(s.Inventory, s.Helmet, 3, 1);
        Assert.Equal(new[] { "Box", "Helmet" }, storage.items.Keys.Select(d => d.id).OrderBy(i => i));
        GridInventory.Unbind(s.Inventory);
        Host.Frame();
        Assert.Empty(s.Inventory.items);
        Assert.Equal(0f, s.Inventory.weight);
        Put(s.Inventory, s.Box, 0, 0);
        Assert.Equal(2, storage.items.Count);
        NoErrors();
    }

    // A library loads every item prefab under Resources once, and serves them by id or at random.
    [Fact]
    public void LibraryLoadsAndServesPrefabs()
    {
        var s = new InventoryScene();
        GridInventoryItem ghost = Prefab("Ghost", 1, 1, 1);
        Host.RegisterResource("Items/Ghost", ghost.gameObject);
        Host.RegisterResource("Items/Box", s.Box.gameObject);
        s.Library.LoadAllItemPrefabs();
        Assert.Same(ghost, GridInventoryLibrary.GetItemPrefab("Ghost"));
        Assert.Same(s.Box, GridInventoryLibrary.GetItemPrefab("Box"));
        Assert.Null(GridInventoryLibrary.GetItemPrefab("Nothing"));
        var drawn = new HashSet<GridInventoryItem>();
        for (int i = 0; i < 100; i++)
        {
            drawn.Add(GridInventoryLibrary.GetRandomItemPrefab());
        }
        Assert.Equal(new HashSet<GridInventoryItem> { s.Box, s.Bar, s.Helmet, ghost }, drawn);
    }

    // Dropping a tagged item on its slot equips it; an item without the tag goes back to its cell.
    [Fact]
    public void DropOnASlotEquips()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem helmet = Put(s.Inventory, s.Helmet, 0, 0);
        GridInventoryItem box = Put(s.Inventory, s.Box, 1, 0);
        Drag(CellPoint(1, 0), SlotPoint);
        Assert.Null(s.Slot.item);
        Assert.Equal(new Vector2Int(1, 0), GridInventory.GetItemCoordinates(box));
        Drag(CellPoint(0, 0), SlotPoint);
        Assert.Same(helmet, s.Slot.item);
        Assert.Null(helmet.inventory);
        Assert.Same(s.Slot.transform, helmet.transform.parent);
        Assert.True(GridInventory.CanItemBePlacedInCoordinates(s.Inventory, Vector2Int.zero, 1, 1));
        NoErrors();
    }

    // A click on an item opens the options panel; GridInventoryDemo02 splits a stack of 5
    // through the amount selector and drops a single item at once.
    [Fact]
    public void Demo02SplitsAndDropsThroughTheOptions()
    {
        var s = new InventoryScene();
        GameScene.Set(s.Inventory, "_allowItemOptions", true);
        GameScene.Set(s.Inventory, "_options", new[]
        {
            new GridInventoryItemOptions.Option { id = 123, style = new GridInventoryItemOptions.Style { name = "Split" } },
            new GridInventoryItemOptions.Option { id = 456, style = new GridInventoryItemOptions.Style { name = "Drop" } },
        });
        var demo = s.Add<GridInventoryDemo02>("Demo02");
        GameScene.Set(demo, "_inventory", s.Inventory);
        GameScene.Set(demo, "_addOnStartCount", 0);
        s.Start();
        GridInventoryItem box = Put(s.Inventory, s.Box, 0, 0, 5);
        GridInventoryItem helmet = Put(s.Inventory, s.Helmet, 1, 0);
        Click(CellPoint(0, 0));
        Assert.True(GridInventoryItemOptions.isOpen);
        Press(s.Options, "Split");
        Press(s.Selector, "Add");
        Press(s.Selector, "Confirm");
        Assert.Equal(new[] { 2, 3 }, s.Inventory.items.Values.Where(i => i.id == "Box").Select(i => i.amount).OrderBy(a => a));
        Host.Run(0.5f);
        Click(CellPoint(1, 0));
        Press(s.Options, "Drop");
        Assert.True(helmet == null);
        Assert.Equal(2, s.Inventory.items.Count);
        NoErrors();
    }

    // GridInventoryDemo01 and GridInventoryDemo03 each fill the inventory at start.
    [Fact]
    public void DemosFillTheInventoryAtStart()
    {
        var s = new InventoryScene();
        foreach (MonoBehaviour demo in new MonoBehaviour[] { s.Add<GridInventoryDemo01>("Demo01"), s.Add<GridInventoryDemo03>("Demo03") })
        {
            GameScene.Set(demo, "_inventory", s.Inventory);
            GameScene.Set(demo, "_itemPrefabs", new[] { s.Box, s.Bar });
            GameScene.Set(demo, "_addOnStartCount", 3);
        }
        s.Start();
        Assert.Equal(6, s.Inventory.items.Count);
        Assert.All(s.Inventory.items.Values, i => Assert.InRange(i.amount, 1, i.maxStack));
        NoErrors();
    }

    static (GameObject Camera, GameObject Body) ThirdPersonScene()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var floor = new GameObject("Floor");
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        var body = new GameObject("Character");
        body.transform.position = new Vector3(0f, 1f, 0f);
        body.AddComponent<GridInventoryDemoThirdPersonCharacterController>();
        return (camera, body);
    }

    // The character walks forward relative to the camera, also after the camera orbits, and
    // jumps and lands back on the floor.
    [Fact]
    public void ThirdPersonWalksOrbitsAndJumps()
    {
        var (camera, body) = ThirdPersonScene();
        Host.Run(0.2f);
        Input.SetAxis("Vertical", 1f);
        Host.Run(1f);
        Near(new Vector3(0f, 1f, 4f), body.transform.position);
        // A quarter turn of the camera: forward is now +x.
        Input.SetAxis("Vertical", 0f);
        Input.SetAxis("Mouse X", 1f);
        Host.Run(0.9f);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Vertical", 1f);
        Host.Run(0.5f);
        Near(new Vector3(2f, 1f, 4f), body.transform.position);
        Input.SetAxis("Vertical", 0f);
        Input.PressKey(KeyCode.Space);
        Host.Run(0.3f);
        Assert.True(body.transform.position.y > 2.5f);
        Host.Run(2f);
        Assert.Equal(1f, body.transform.position.y, 3);
        // With no camera in the scene the rig brings its own, which follows a character there.
        Object.DestroyImmediate(body);
        Object.DestroyImmediate(camera);
        var lone = new GameObject("Lone");
        lone.AddComponent<GridInventoryDemoThirdPersonCharacterController>();
        Host.Run(1f);
        Assert.Contains(Object.FindObjectsByType<Camera>(FindObjectsSortMode.None), c => c.transform.position.z < -4f);
        NoErrors();
    }

    /* The rules its calls rest on */

    // A 6-column, 62-slot grid is 6 by 11: the last row has two cells, its four blank ones take nothing.
    [Fact]
    public void Grid_RoundsRowsUpAndItsBlankCellsTakeNothing()
    {
        var s = new InventoryScene(6, 62);
        s.Start();
        Assert.Equal((6, 11), (s.Inventory.gridWidth, s.Inventory.gridHeight));
        Assert.True(GridInventory.CanItemBePlacedInCoordinates(s.Inventory, new Vector2Int(0, 10), 2, 1));
        for (int x = 2; x < 6; x++)
        {
            Assert.False(GridInventory.CanItemBePlacedInCoordinates(s.Inventory, new Vector2Int(x, 10), 1, 1));
        }
        Assert.False(GridInventory.CanItemBePlacedInCoordinates(s.Inventory, new Vector2Int(5, 0), 2, 1));
        Assert.False(GridInventory.CanItemBePlacedInCoordinates(s.Inventory, new Vector2Int(-1, 0), 1, 1));
    }

    // Add fits first-fit in row order, turning an item when only that fits, refuses an item already in
    // the inventory, raises the events and sums the weight; Generate puts the items back where they were
    // (as adds, without removes).
    [Fact]
    public void Add_FirstFitEventsWeightAndGenerate()
    {
        var s = new InventoryScene(2, 4);
        s.Start();
        var added = new List<Vector2Int>();
        var removed = new List<Vector2Int>();
        GridInventory.AddDelegate onAdd = (inv, item, at) => added.Add(at);
        GridInventory.RemoveDelegate onRemove = (inv, item, at, destroy) => removed.Add(at);
        GridInventory.OnItemAddedToInventory += onAdd;
        GridInventory.OnItemRemovedFromInventory += onRemove;
        try
        {
            GridInventoryItem box = Object.Instantiate(s.Box);
            box.SetAmount(3);
            Assert.True(box.PlaceInInventory(s.Inventory));
            Assert.False(box.PlaceInInventory(s.Inventory));
            GridInventoryItem bar = Object.Instantiate(s.Bar);
            Assert.True(GridInventory.Add(s.Inventory, bar));
            Assert.Equal((new Vector2Int(1, 0), Rotation.Rotated), (GridInventory.GetItemCoordinates(bar), bar.rotation));
            Assert.Equal(new Vector2Int(0, 1), GridInventory.GetFreeCoordinate(s.Inventory, 1, 1));
            Assert.Equal(new Vector2Int(-1, -1), GridInventory.GetFreeCoordinate(s.Inventory, 2, 1));
            Assert.Equal(4f, s.Inventory.weight);
            s.Inventory.Generate();
            Assert.Same(bar, GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(1, 1)));
            Assert.True(GridInventory.Remove(box, true));
            Assert.False(GridInventory.Remove(box, true));
            Assert.Equal(1f, s.Inventory.weight);
            Assert.Equal(new[] { new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(0, 0), new Vector2Int(1, 0) }, added);
            Assert.Equal(new[] { new Vector2Int(0, 0) }, removed);
        }
        finally
        {
            GridInventory.OnItemAddedToInventory -= onAdd;
            GridInventory.OnItemRemovedFromInventory -= onRemove;
        }
    }

    // Stacking by drag stops at maxStack: what does not fit stays behind; when both stacks hold more
    // than one and more than one fits, the amount selector asks how many.
    [Fact]
    public void Stacking_StopsAtMaxStackAndAsksAnAmount()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem full = Put(s.Inventory, s.Box, 0, 0, 4);
        GridInventoryItem dragged = Put(s.Inventory, s.Box, 1, 0, 3);
        GridInventoryItem other = Put(s.Inventory, s.Box, 2, 0, 2);
        Drag(CellPoint(1, 0), CellPoint(0, 0));
        Assert.Equal((5, 2), (full.amount, dragged.amount));
        Assert.False(GridInventory.CanItemsBeStacked(full, dragged));
        Assert.False(GridInventory.CanItemsBeStacked(other, s.Helmet));
        Drag(CellPoint(1, 0), CellPoint(2, 0));
        Assert.True(GridInventoryAmountSelector.isOpen);
        Press(s.Selector, "Confirm");
        Assert.Equal((3, 1), (other.amount, dragged.amount));
        Host.Frame();
        Assert.False(GridInventoryAmountSelector.isOpen);
        Assert.Equal(new Vector2Int(1, 0), GridInventory.GetItemCoordinates(dragged));
        Drag(CellPoint(1, 0), CellPoint(2, 0));
        Assert.Equal(4, other.amount);
        Assert.True(dragged == null);
        NoErrors();
    }

    // A swap needs equal sizes: dragging onto an equal-sized item of another kind swaps their cells,
    // onto a larger one puts the dragged item back.
    [Fact]
    public void Swap_NeedsEqualSizes()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem box = Put(s.Inventory, s.Box, 0, 0);
        GridInventoryItem helmet = Put(s.Inventory, s.Helmet, 3, 0);
        GridInventoryItem bar = Put(s.Inventory, s.Bar, 0, 2);
        Assert.False(GridInventory.CanItemsBeSwapped(box, bar));
        Drag(CellPoint(0, 0), CellPoint(3, 0));
        Assert.Equal((new Vector2Int(3, 0), new Vector2Int(0, 0)), (GridInventory.GetItemCoordinates(box), GridInventory.GetItemCoordinates(helmet)));
        Drag(CellPoint(3, 0), CellPoint(0, 2));
        Assert.Equal((new Vector2Int(3, 0), new Vector2Int(0, 2)), (GridInventory.GetItemCoordinates(box), GridInventory.GetItemCoordinates(bar)));
        NoErrors();
    }

    // A drop on nothing (off the grids, the slot and the actors) puts the item back in its cell, at
    // the rotation it had before the drag, and ends the drag.
    [Fact]
    public void Drop_OnNothingPutsTheItemBack()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem bar = Put(s.Inventory, s.Bar, 1, 1);
        Drag(CellPoint(1, 1), new Vector3(1500f, 300f), rotate: true);
        Host.Run(1f);
        Assert.Equal((new Vector2Int(1, 1), Rotation.Normal), (GridInventory.GetItemCoordinates(bar), bar.rotation));
        Assert.Same(s.Inventory.transform, bar.transform.parent.parent);
        Assert.Equal(new Vector2(50f, -50f), bar.rectTransform.anchoredPosition);
        // The drag is over: the next one moves the item.
        Drag(CellPoint(1, 1), CellPoint(4, 3));
        Assert.Equal(new Vector2Int(4, 3), GridInventory.GetItemCoordinates(bar));
        NoErrors();
    }

    // SplitItem puts the copy in the first free cell, turned when only the turned size fits there, and
    // gives nothing when neither fits or the stack is too small; at a given cell it checks the
    // footprint of the rotation asked.
    [Fact]
    public void SplitItem_TurnsTheCopyWhenOnlyThatFits()
    {
        var s = new InventoryScene(3, 6);
        s.Start();
        GridInventoryItem plank = Put(s.Inventory, Prefab("Plank", 2, 1, 10), 0, 0, 6);
        Put(s.Inventory, s.Box, 0, 1);
        Put(s.Inventory, s.Box, 1, 1);
        Assert.Null(GridInventory.SplitItem(plank, 6));
        GridInventoryItem copy = GridInventory.SplitItem(plank, 2);
        Assert.Equal((4, 2), (plank.amount, copy.amount));
        Assert.Equal((new Vector2Int(2, 0), Rotation.Rotated), (GridInventory.GetItemCoordinates(copy), copy.rotation));
        Assert.Null(GridInventory.SplitItem(plank, 1));
        Assert.Equal(4, plank.amount);
        GridInventory.Remove(copy, true);
        GridInventory.Remove(GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(1, 1)), true);
        // Turned at (1,1), the copy would cover a third row the grid lacks.
        Assert.Null(GridInventory.SplitItem(plank, 1, 1, 1, Rotation.Rotated));
        copy = GridInventory.SplitItem(plank, 1, 2, 0, Rotation.Rotated);
        Assert.Equal((new Vector2Int(2, 0), Rotation.Rotated), (GridInventory.GetItemCoordinates(copy), copy.rotation));
    }

    // A slot takes an item only when every slot tag matches (case aside); a second item sends the first
    // back to the inventory; Remove leaves an item unhandled, RemoveAndPutInInventory puts it in a free cell.
    [Fact]
    public void Slot_TakesOnlyFullyTaggedItemsAndGivesThemBack()
    {
        var s = new InventoryScene(2, 2);
        s.Start();
        GridInventoryItem helmet = Put(s.Inventory, s.Helmet, 0, 0);
        GridInventoryItem other = Put(s.Inventory, s.Helmet, 1, 0);
        Assert.False(s.Slot.Insert(Object.Instantiate(s.Box)));
        GameScene.Set(s.Slot, "_tags", new[] { "Helmet", "Rare" });
        Assert.False(s.Slot.CanItemBeInserted(helmet));
        GameScene.Set(s.Slot, "_tags", new[] { "ARMOR", "helmet" });
        Assert.True(s.Slot.Insert(helmet));
        Assert.True(s.Slot.Insert(other));
        Assert.Equal(new Vector2Int(0, 0), GridInventory.GetItemCoordinates(helmet));
        var unhandled = new List<GridInventoryItem>();
        GridInventoryEquipmentSlot.UnhandledItemDelegate onUnhandled = unhandled.Add;
        GridInventoryEquipmentSlot.OnUnhandledItem += onUnhandled;
        try
        {
            s.Slot.Remove();
            Assert.Equal(new[] { other }, unhandled);
            Assert.False(other.gameObject.activeSelf);
            Assert.True(s.Slot.Insert(helmet));
            s.Slot.RemoveAndPutInInventory(s.Inventory);
            Assert.Null(s.Slot.item);
            Assert.Equal(new Vector2Int(0, 0), GridInventory.GetItemCoordinates(helmet));
        }
        finally
        {
            GridInventoryEquipmentSlot.OnUnhandledItem -= onUnhandled;
        }
    }

    // The storage fills first-fit (turning when only that fits), refuses a taken cell, frees cells on
    // Remove, changes an amount in place, and Clear and Initialize(columns, slots) empty it.
    [Fact]
    public void Storage_AddRemoveSetAmountClear()
    {
        var s = new InventoryScene();
        var storage = s.Add<GridInventoryStorage>("Storage");
        GameScene.Set(storage, "_columns", 1);
        GameScene.Set(storage, "_slots", 3);
        s.Start();
        Assert.True(storage.Add("Box", 2));
        Assert.True(storage.Add("Bar", 1));
        Assert.False(storage.Add("Box", 0, 1, 1, false));
        Assert.False(storage.Add("Nothing", 1));
        Assert.True(storage.items.Keys.Single(d => d.id == "Bar").rotated);
        Assert.True(storage.SetAmount(new Vector2Int(0, 0), 4));
        Assert.Equal(4, storage.items.Keys.Single(d => d.id == "Box").amount);
        Assert.True(storage.Remove(new Vector2Int(0, 1)));
        Assert.False(storage.Remove(new Vector2Int(0, 2)));
        Assert.True(storage.Add("Bar", 0, 1, 1, true));
        storage.Clear();
        Assert.Empty(storage.items);
        Assert.True(storage.Add("Bar", 0, 0, 1, true));
        storage.Initialize(2, 2);
        Assert.Empty(storage.items);
        Assert.True(storage.Add("Bar", 1));
        Assert.False(storage.items.Keys.Single().rotated);
    }

    // Bind drops the stored ids the library lacks, keeps the amounts, and a split in the bound
    // inventory writes both stacks to the storage.
    [Fact]
    public void Bind_DropsUnknownIdsAndKeepsSplitsInStorage()
    {
        var s = new InventoryScene();
        var storage = s.Add<GridInventoryStorage>("Storage");
        s.Start();
        Assert.True(storage.Add(Prefab("Ghost", 1, 1, 1), 0, 0));
        Assert.True(storage.Add("Box", 1, 0, 5, false));
        s.Inventory.Bind(storage);
        Assert.Equal(new[] { "Box" }, storage.items.Keys.Select(d => d.id));
        Assert.Equal(new[] { "Box" }, s.Inventory.items.Values.Select(i => i.id));
        GridInventory.SplitItem(s.Inventory.items[new Vector2Int(1, 0)], 2);
        Assert.Equal(new[] { (0, 2), (1, 3) }, storage.items.Keys.Select(d => (d.x, d.amount)).OrderBy(p => p.x));
        NoErrors();
    }

    // The library refuses a second prefab of an id, fills its first empty entry, and drops empty entries.
    [Fact]
    public void Library_KeepsIdsUniqueAndFillsGaps()
    {
        var s = new InventoryScene();
        var list = new List<GridInventoryItem> { s.Box, null, s.Bar, null };
        GameScene.Set(s.Library, "_itemPrefabs", list);
        Assert.False(GridInventoryLibrary.AddItemPrefab(Prefab("Box", 1, 1, 1)));
        GridInventoryItem ghost = Prefab("Ghost", 1, 1, 1);
        Assert.True(GridInventoryLibrary.AddItemPrefab(ghost));
        Assert.Same(ghost, list[1]);
        s.Library.ClearItemPrefabsNullValues();
        Assert.Equal(new[] { s.Box, ghost, s.Bar }, list);
    }

    // A click outside the open options panel closes it and chooses nothing.
    [Fact]
    public void Options_ClickOutsideCancels()
    {
        var s = new InventoryScene();
        GameScene.Set(s.Inventory, "_allowItemOptions", true);
        GameScene.Set(s.Inventory, "_options", new[] { new GridInventoryItemOptions.Option { id = 7, style = new GridInventoryItemOptions.Style { name = "Use" } } });
        s.Start();
        Put(s.Inventory, s.Box, 0, 0);
        int chosen = 0;
        GridInventory.OptionDelegate onOption = (inv, item, option) => chosen++;
        GridInventory.OnItemOptionClicked += onOption;
        try
        {
            Click(CellPoint(0, 0));
            Assert.True(s.Options.transform.GetChild(0).gameObject.activeSelf);
            Click(new Vector3(1500f, 200f));
            Assert.False(s.Options.transform.GetChild(0).gameObject.activeSelf);
            Host.Frame();
            Assert.False(GridInventoryItemOptions.isOpen);
            Assert.Equal(0, chosen);
        }
        finally
        {
            GridInventory.OnItemOptionClicked -= onOption;
        }
    }

    // The camera is pulled in front of a wall behind the character, and never by the character's own colliders.
    [Fact]
    public void ThirdPersonCamera_PulledInFrontOfWhatItHits()
    {
        var (camera, body) = ThirdPersonScene();
        var own = new GameObject("Backpack");
        own.transform.SetParent(body.transform, false);
        own.transform.localPosition = new Vector3(0.5f, 1.5f, -2f);
        own.AddComponent<BoxCollider>();
        Host.Run(2f);
        Assert.InRange(camera.transform.position.z, -5.1f, -4.9f);
        Object.Destroy(own);
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(0f, 2f, -3.5f);
        wall.AddComponent<BoxCollider>().size = new Vector3(10f, 4f, 1f);
        Host.Run(2f);
        Assert.InRange(camera.transform.position.z, -3.1f, -2.9f);
    }
}
