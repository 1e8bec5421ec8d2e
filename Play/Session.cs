// The start: runs typed commands against the built scene and reports what changed on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using GarsaLin.GridInventorySystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GlobalParameters;

/// <summary>
/// Takes the README's commands (click, drag, hover, wait) on a scene built by GameScene.Build.
/// Simulated time passes only while a command runs, in frames of 1/60 s. After each command it
/// writes what changed: texts, panels, the shop grid, the actors, the camera, the muscles; the
/// engine's log goes to the same writer as it comes.
/// </summary>
public class Session
{
    const float Dt = 1f / 60f;
    readonly TextWriter _Out;
    // What was last reported, so only changes are written.
    readonly Dictionary<TMP_Text, string> _Texts = new Dictionary<TMP_Text, string>();
    readonly Dictionary<string, string> _States = new Dictionary<string, string>();

    public Session(TextWriter output)
    {
        _Out = output;
        Host.Log = line => _Out.WriteLine("  log: " + line);
    }

    /// <summary>True once the game asked to quit (Application.Quit).</summary>
    public bool Ended => Host.QuitRequested;

    /// <summary>The shop grid.</summary>
    public GridInventory Shop => GameScene.Shop;

    /// <summary>Runs the first frames (the Starts) and reports the whole start state.</summary>
    public void Start()
    {
        _Out.WriteLine("> start");
        Frames(2);
        Report();
    }

    /// <summary>
    /// Runs one command line: "click NAME", "drag C,R TARGET [rotate]", "hover C,R" or "wait SECONDS",
    /// then reports. Blank lines and lines starting with # are skipped.
    /// </summary>
    public void Execute(string line)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        _Out.WriteLine("> " + line);
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string error = null;
        switch (w[0].ToLowerInvariant())
        {
            case "click":
                error = w.Length == 2 ? Click(w[1]) : "usage: click NAME";
                break;
            case "drag":
                error = w.Length >= 3 && w.Length <= 4 && (w.Length == 3 || w[3].Equals("rotate", StringComparison.OrdinalIgnoreCase))
                    ? Drag(w[1], w[2], w.Length == 4) : "usage: drag C,R TARGET [rotate]";
                break;
            case "hover":
                error = w.Length == 2 ? Hover(w[1]) : "usage: hover C,R";
                break;
            case "wait":
                if (w.Length == 2 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s) && s >= 0)
                {
                    Frames((int)Math.Round(s * 60));
                }
                else
                {
                    error = "usage: wait SECONDS";
                }
                break;
            default:
                error = "unknown command; use click NAME | drag C,R TARGET [rotate] | hover C,R | wait SECONDS";
                break;
        }
        if (error != null)
        {
            _Out.WriteLine("  ? " + error);
        }
        Report();
        if (Ended)
        {
            _Out.WriteLine("  quit");
        }
    }

    /* Commands */

    string Click(string name)
    {
        Button button = UnityEngine.Object.FindObjectsByType<Button>(FindObjectsSortMode.None)
            .FirstOrDefault(b => b.name == name && b.isActiveAndEnabled && b.interactable);
        if (button == null)
        {
            return "no active, interactable button " + name;
        }
        // A button under another graphic (the end panel, a mask) can't be pressed.
        var rt = (RectTransform)button.transform;
        var hits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = rt.position + rt.rotation * Vector3.Scale(rt.rect.center, rt.lossyScale) }, hits);
        if (hits.Count > 0 && !Within(hits[0].gameObject.transform, button.transform))
        {
            return name + " is covered by " + hits[0].gameObject.name;
        }
        button.onClick.Invoke();
        Frames(6);
        return null;
    }

    string Hover(string cell)
    {
        if (!TryCell(cell, out Vector2Int c))
        {
            return "not a shop cell: " + cell;
        }
        Input.SetMousePosition(CellScreenPoint(c.x, c.y));
        Frames(10);
        return null;
    }

    string Drag(string from, string target, bool rotate)
    {
        if (!TryCell(from, out Vector2Int c))
        {
            return "not a shop cell: " + from;
        }
        if (GridInventory.GetItemOnCoordinates(Shop, c) == null)
        {
            return "no item at " + from;
        }
        Vector2 start = CellScreenPoint(c.x, c.y);
        Vector2 end;
        if (TryCell(target, out Vector2Int t))
        {
            end = CellScreenPoint(t.x, t.y);
        }
        else if (!TryPartScreenPoint(target, out end))
        {
            return "not a cell or body part: " + target + " (Head, Chest, LeftArm1 ... RightLeg2, Body)";
        }
        else if (end.x < 0 || end.y < 0 || end.x > Screen.width || end.y > Screen.height)
        {
            return target + " is off screen in this view";
        }
        Input.SetMousePosition(start);
        Frames(1);
        Input.SetMouseButton(0, true);
        Frames(1);
        const int steps = 20;
        for (int i = 1; i <= steps; i++)
        {
            Input.SetMousePosition(Vector2.Lerp(start, end, i / (float)steps));
            bool turn = rotate && i == steps / 2;
            if (turn)
            {
                Input.SetMouseButton(1, true);
            }
            Frames(1);
            if (turn)
            {
                Input.SetMouseButton(1, false);
            }
        }
        // The dragged item trails the pointer; rest until it is there, then show the aim.
        Frames(20);
        Report();
        Input.SetMouseButton(0, false);
        Frames(30);
        return null;
    }

    /* Positions */

    /// <summary>The screen point at the centre of shop cell (column, row), from the grid's layout.</summary>
    public Vector2 CellScreenPoint(int column, int row)
    {
        var layout = (RectTransform)Shop.transform.Find("Layout");
        Rect r = layout.rect;
        Vector3 p = layout.position, s = layout.lossyScale;
        float cell = r.width / Shop.baseColumns;
        float left = p.x + r.xMin * s.x, top = p.y + r.yMax * s.y;
        return new Vector2(left + (column + 0.5f) * cell * s.x, top - (row + 0.5f) * cell * s.y);
    }

    /// <summary>
    /// The screen point of the player's body part: a BodyParts name (Head, Chest, LeftArm1 ...),
    /// a node name (bone_66), or Body for the body away from every part.
    /// </summary>
    public bool TryPartScreenPoint(string word, out Vector2 point)
    {
        point = default;
        ControlActor player = GameManager.Instance != null ? GameManager.Instance.Player : null;
        if (player == null)
        {
            return false;
        }
        Transform node = null;
        if (word.Equals("Body", StringComparison.OrdinalIgnoreCase))
        {
            node = player.transform;
        }
        else
        {
            foreach (KeyValuePair<string, BodyParts> kv in BodyPartsNodes)
            {
                if (kv.Key.Equals(word, StringComparison.OrdinalIgnoreCase) || kv.Value.ToString().Equals(word, StringComparison.OrdinalIgnoreCase))
                {
                    node = player.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == kv.Key);
                }
            }
        }
        if (node == null)
        {
            return false;
        }
        point = Camera.main.WorldToScreenPoint(node.position);
        return true;
    }

    /// <summary>The cell "C,R" of the shop item with that id (e.g. "Egg"), or null.</summary>
    public string CellOf(string id)
    {
        foreach (KeyValuePair<Vector2Int, GridInventoryItem> kv in Shop.items.OrderBy(k => k.Key.y).ThenBy(k => k.Key.x))
        {
            if (kv.Value != null && kv.Value.id == id)
            {
                return kv.Key.x + "," + kv.Key.y;
            }
        }
        return null;
    }

    static bool Within(Transform t, Transform ancestor)
    {
        for (; t != null; t = t.parent)
        {
            if (t == ancestor)
            {
                return true;
            }
        }
        return false;
    }

    static bool TryCell(string s, out Vector2Int cell)
    {
        cell = default;
        string[] p = s.Split(',');
        if (p.Length == 2 && int.TryParse(p[0], out int c) && int.TryParse(p[1], out int r) && c >= 0 && r >= 0)
        {
            cell = new Vector2Int(c, r);
            return true;
        }
        return false;
    }

    // Float texts come and go within a second, so they are reported in the frame they show.
    void Frames(int n)
    {
        for (int i = 0; i < n && !Ended; i++)
        {
            Host.Frame(Dt);
            ReportTexts(true);
        }
    }

    /* Reporting */

    /// <summary>Writes what changed since the last report.</summary>
    public void Report()
    {
        ReportTexts();
        UIManager ui = UIManager.Instance;
        if (ui != null)
        {
            Panel("ShopPanel", ui.ShopPanel);
            Panel("TextPanel", ui.TextPanel);
            Panel("BattlePanel", ui.BattlePanel);
            Panel("EndGamePanel", ui.EndGamePanel);
            Panel("ShopMask", ui.ShopMask);
        }
        Panel("HoverBox", GameScene.HoverBox);
        Panel("AmountSelector", GameScene.AmountSelector);
        if (GameScene.EndImage != null && GameScene.EndImage.gameObject.activeInHierarchy)
        {
            Color c = GameScene.EndImage.color;
            State("EndImage", c.a >= 0.999f && c.r + c.g + c.b < 0.001f ? "black" : "fading (alpha " + c.a.ToString("0.0", CultureInfo.InvariantCulture) + ")");
        }
        if (GameScene.Aim != null && GameScene.Aim.gameObject.activeInHierarchy)
        {
            // The contest's controls: the aim arrow (0 at the bar's left end, 1 at its right) and the pose selector.
            float x = GameScene.Aim.transform.Find("Arrow").localPosition.x / ((RectTransform)GameScene.Aim.transform).rect.width;
            State("aim", GameScene.Aim.IsMove ? F("moving at {0:0.00}", x) : F("stopped at {0:0.00} (points x{1:0.#})", x, GameScene.Aim.GetDifferent()));
            State("pose selector", (GameScene.Poses.IsRandom ? "cycling at " : "") + (ActionType)GameScene.Poses.CurIndex);
        }
        State("shop", GridText(), true);
        State("actors", string.Join(", ", UnityEngine.Object.FindObjectsByType<ControlActor>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(a => a.CurHeroType + (a.IsPlayer ? " (player" : " (rival") + (a.gameObject.activeInHierarchy ? "" : ", hidden") + (a.IsDead ? ", dead)" : ")"))));
        // Pooled effects that are out (the float texts show as texts).
        State("effects", string.Join(", ", UnityEngine.Object.FindObjectsByType<AutoRecover>(FindObjectsSortMode.None)
            .Where(a => a.GetComponent<TMP_Text>() == null).Select(a => a.name.Replace("(Clone)", "") + " at " + Nearest(a.transform.position))
            .Concat(UnityEngine.Object.FindObjectsByType<ControlBuff>(FindObjectsSortMode.None).Select(b => "buff " + b.CurBuff + " on " + Nearest(b.transform.position)))
            .DefaultIfEmpty("none")));
        if (ui != null)
        {
            State("ShopBG", F("x {0:0.#}", ui.ShopBG.position.x));
        }
        Camera cam = Camera.main;
        if (cam != null)
        {
            Vector3 p = cam.transform.position;
            State("camera", F("size {0:0.#} at ({1:0.#}, {2:0.#})", cam.orthographicSize, p.x, p.y));
        }
        ControlPlayerManager pm = ControlPlayerManager.Instance;
        if (pm != null)
        {
            // The muscle gained per part (the base strengths of the actor come on top).
            string grown = string.Join(", ", Enum.GetValues(typeof(BodyParts)).Cast<BodyParts>()
                .Where(bp => pm.GetBodyMuscle(bp) != 0f).Select(bp => F("{0} {1:0.###}", bp, pm.GetBodyMuscle(bp))));
            State("muscle", grown.Length == 0 ? "none grown" : grown);
        }
    }

    void ReportTexts(bool floatsOnly = false)
    {
        foreach (TMP_Text t in _Texts.Keys.Where(k => k == null).ToList())
        {
            _Texts.Remove(t);
        }
        IEnumerable<TMP_Text> texts = floatsOnly
            ? _Texts.Keys.Where(k => k is TextMeshPro).Concat(UnityEngine.Object.FindObjectsByType<TextMeshPro>(FindObjectsSortMode.None)).Distinct().ToList()
            : UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (TMP_Text t in texts)
        {
            // Item amounts are part of the grid's report.
            bool shown = t.gameObject.activeInHierarchy && t.GetComponentInParent<GridInventoryItem>(true) == null;
            if (!shown)
            {
                _Texts.Remove(t);
                continue;
            }
            string text = t.text ?? "";
            bool known = _Texts.TryGetValue(t, out string last);
            if (known && last == text)
            {
                continue;
            }
            _Texts[t] = text;
            // A text that comes into view blank says nothing; one that goes blank does.
            if (!known && text.Length == 0 && t != (UIManager.Instance != null ? UIManager.Instance.SelectedOrganText : null))
            {
                continue;
            }
            string name = t.name.Replace("(Clone)", "");
            if (t is TextMeshPro)
            {
                name += " near " + Nearest(t.transform.position);
            }
            _Out.WriteLine("  " + name + ": " + (text.Length == 0 ? "(blank)" : text.Replace("\n", " | ")));
        }
    }

    // The actor a world text floats over.
    static string Nearest(Vector3 p)
    {
        ControlActor best = null;
        foreach (ControlActor a in UnityEngine.Object.FindObjectsByType<ControlActor>(FindObjectsSortMode.None))
        {
            if (best == null || Mathf.Abs(a.transform.position.x - p.x) < Mathf.Abs(best.transform.position.x - p.x))
            {
                best = a;
            }
        }
        return best != null ? best.CurHeroType.ToString() : "nobody";
    }

    string GridText()
    {
        if (Shop == null)
        {
            return "";
        }
        var sb = new StringBuilder();
        foreach (KeyValuePair<Vector2Int, GridInventoryItem> kv in Shop.items.OrderBy(k => k.Key.y).ThenBy(k => k.Key.x))
        {
            GridInventoryItem item = kv.Value;
            if (item == null)
            {
                continue;
            }
            sb.Append(F("\n    {0},{1} {2} x{3} ({4}x{5}, {6} gold)", kv.Key.x, kv.Key.y, item.id, item.amount, item.width, item.height, item.price));
        }
        return sb.Length == 0 ? " (empty)" : sb.ToString();
    }

    void Panel(string name, GameObject go)
    {
        if (go != null)
        {
            State(name, go.activeInHierarchy ? "open" : "closed");
        }
    }

    void State(string key, string value, bool block = false)
    {
        if (_States.TryGetValue(key, out string last) && last == value)
        {
            return;
        }
        _States[key] = value;
        _Out.WriteLine("  " + key + ":" + (block ? "" : " ") + value);
    }

    static string F(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
}
