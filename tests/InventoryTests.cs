using System.Linq;
using GarsaLin.GridInventorySystem;
using UnityEngine;
using Xunit;
using static InventoryScene;

public class InventoryTests : SceneTest
{
    [Fact]
    public void Job24_DragMovesAndRotates()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem bar = Object.Instantiate(s.Bar);
        Assert.True(GridInventory.Add(s.Inventory, bar, 0, 0, true, GridInventoryItem.Rotation.Normal));
        Host.Frame();
        Drag(CellPoint(0, 0), CellPoint(3, 2));
        System.Console.WriteLine(string.Join("\n", Logged));
        Assert.Equal(new Vector2Int(3, 2), GridInventory.GetItemCoordinates(bar));
        Assert.Equal(new Vector2(150, -100), bar.rectTransform.anchoredPosition);
        Drag(CellPoint(3, 2), CellPoint(5, 0), true);
        System.Console.WriteLine(string.Join("\n", Logged));
        Assert.Equal(GridInventoryItem.Rotation.Rotated, bar.rotation);
        Assert.Equal(new Vector2Int(5, 0), GridInventory.GetItemCoordinates(bar));
        Assert.Same(bar, GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(5, 1)));
    }
    [Fact]
    public void Job27_DropOnSlotEquips()
    {
        var s = new InventoryScene();
        s.Start();
        GridInventoryItem helmet = Object.Instantiate(s.Helmet);
        GridInventoryItem box = Object.Instantiate(s.Box);
        Assert.True(GridInventory.Add(s.Inventory, helmet, 0, 0, true, GridInventoryItem.Rotation.Normal));
        Assert.True(GridInventory.Add(s.Inventory, box, 1, 0, true, GridInventoryItem.Rotation.Normal));
        Host.Frame();
        Drag(CellPoint(1, 0), new Vector3(800, 600));
        System.Console.WriteLine("LOG1 " + string.Join("\n", Logged));
        Assert.Null(s.Slot.item);
        Assert.Equal(new Vector2Int(1, 0), GridInventory.GetItemCoordinates(box));
        Drag(CellPoint(0, 0), new Vector3(800, 600));
        System.Console.WriteLine("LOG2 " + string.Join("\n", Logged));
        Assert.Same(helmet, s.Slot.item);
        Assert.Null(helmet.inventory);
        Assert.Same(s.Slot.transform, helmet.transform.parent);
    }

    [Fact]
    public void Job25_BindRestoresStorage()
    {
        var s = new InventoryScene();
        var storage = s.Add<GridInventoryStorage>("Storage");
        GameScene.Set(storage, "_id", "Save");
        GameScene.Set(storage, "_columns", 4);
        GameScene.Set(storage, "_slots", 8);
        s.Start();
        Assert.True(storage.Add("Box", 3));
        Assert.True(storage.Add("Bar", 1, 0, 1, true));
        Assert.Same(storage, GridInventoryStorage.GetStorage("Save"));
        GridInventory.Bind(s.Inventory, storage);
        Host.Frame();
        Assert.Equal((4, 2), (s.Inventory.gridWidth, s.Inventory.gridHeight));
        GridInventoryItem box = GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(0, 0));
        GridInventoryItem bar = GridInventory.GetItemOnCoordinates(s.Inventory, new Vector2Int(1, 1));
        Assert.Equal(("Box", 3), (box.id, box.amount));
        Assert.Equal(("Bar", GridInventoryItem.Rotation.Rotated), (bar.id, bar.rotation));
        GridInventory.Remove(bar, true);
        Assert.Single(storage.items);
        GridInventory.Unbind(s.Inventory);
        Host.Frame();
        Assert.Empty(s.Inventory.items);
        Assert.Single(storage.items);
        Assert.Equal(3, storage.items.Keys.Single().amount);
        System.Console.WriteLine("LOG25 " + string.Join("\n", Logged));
    }

    [Fact]
    public void Job26_LibraryLoadsAndServesPrefabs()
    {
        var s = new InventoryScene();
        Host.RegisterResource("Items/Box", s.Box.gameObject);
        Host.RegisterResource("Items/Bar", s.Bar.gameObject);
        var lib = ScriptableObject.CreateInstance<GridInventoryLibrary>();
        lib.LoadAllItemPrefabs();
        lib.LoadAllItemPrefabs();
        Assert.Same(s.Bar, GridInventoryLibrary.GetItemPrefab("Bar"));
        Assert.Null(GridInventoryLibrary.GetItemPrefab("Nothing"));
        Assert.Contains(GridInventoryLibrary.GetRandomItemPrefab(), new[] { s.Box, s.Bar, s.Helmet });
        System.Console.WriteLine("LOG26 " + string.Join("\n", Logged));
    }

    [Fact]
    public void Job28_Demo02SplitsAndDropsThroughOptions()
    {
        var s = new InventoryScene();
        GameScene.Set(s.Inventory, "_allowItemOptions", true);
        GameScene.Set(s.Inventory, "_options", new[]
        {
            new GridInventoryItemOptions.Option { id = 123, style = new GridInventoryItemOptions.Style { name = "Split" } },
            new GridInventoryItemOptions.Option { id = 456, style = new GridInventoryItemOptions.Style { name = "Drop" } },
        });
        var demo = s.Add<GridInventoryDemo02>("Demo");
        GameScene.Set(demo, "_inventory", s.Inventory);
        GameScene.Set(demo, "_addOnStartCount", 0);
        s.Start();
        GridInventoryItem box = Object.Instantiate(s.Box);
        box.SetAmount(5);
        GridInventoryItem helmet = Object.Instantiate(s.Helmet);
        GridInventory.Add(s.Inventory, box, 0, 0, true, GridInventoryItem.Rotation.Normal);
        GridInventory.Add(s.Inventory, helmet, 1, 0, true, GridInventoryItem.Rotation.Normal);
        Host.Frame();
        Click(CellPoint(0, 0));
        System.Console.WriteLine("LOG28a " + string.Join("\n", Logged) + GridInventoryItemOptions.isOpen + GridInventoryInput.singleton + s.Options.GetComponentsInChildren<UnityEngine.UI.Button>().Length);
        Assert.True(GridInventoryItemOptions.isOpen);
        Press(s.Options, "Split");
        Press(s.Selector, "Add");
        Press(s.Selector, "Confirm");
        System.Console.WriteLine("LOG28 " + string.Join("\n", Logged));
        Assert.Equal(new[] { 2, 3 }, s.Inventory.items.Values.Where(i => i.id == "Box").Select(i => i.amount).OrderBy(a => a));
        Host.Run(0.5f);
        Click(CellPoint(1, 0));
        Press(s.Options, "Drop");
        Assert.Null(helmet.inventory);
        Host.Frame();
        Assert.True(helmet == null);
    }

    [Fact]
    public void Job29_DemosFillAtStart()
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
        System.Console.WriteLine("LOG29 " + string.Join("\n", Logged));
    }

    [Fact]
    public void Job30_ThirdPersonWalksJumpsAndOrbits()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var floor = new GameObject("Floor");
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        var body = new GameObject("Character");
        body.SetActive(false);
        body.transform.position = new Vector3(0f, 1f, 0f);
        var controller = body.AddComponent<GarsaLin.GridInventorySystem.Demo.GridInventoryDemoThirdPersonCharacterController>();
        body.SetActive(true);
        Host.Run(0.5f);
        System.Console.WriteLine("LOG30a " + body.transform.position + " cam " + camera.transform.position + string.Join("\n", Logged));
        Input.SetAxis("Vertical", 1f);
        Host.Run(1f);
        System.Console.WriteLine("LOG30b " + body.transform.position + " cam " + camera.transform.position);
        Input.SetAxis("Vertical", 0f);
        Input.PressKey(KeyCode.Space);
        Host.Frame();
        Host.Run(0.3f);
        System.Console.WriteLine("LOG30c " + body.transform.position + " cam " + camera.transform.position);
        Host.Run(2f);
        System.Console.WriteLine("LOG30d " + body.transform.position + " cam " + camera.transform.position);
        Input.SetAxis("Mouse X", 1f);
        Host.Run(0.9f);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Vertical", 1f);
        Host.Run(1f);
        System.Console.WriteLine("LOG30e " + body.transform.position + " cam " + camera.transform.position + string.Join("\n", Logged));
    }
}
