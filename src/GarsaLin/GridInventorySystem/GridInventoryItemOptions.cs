namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using TMPro;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The panel of options shown by an item when it is clicked in an inventory that allows
    /// options. It shows one button per option; choosing one, or clicking outside the panel, closes
    /// it.
    /// </summary>
    public class GridInventoryItemOptions : MonoBehaviour
    {
        public enum Result { Canceled, Selected }
        /// <summary>
        /// selectedOption is the id of the chosen option; a canceled panel gives -1.
        /// </summary>
        public delegate void ResultDelegate(GridInventoryItem item, Result result, int selectedOption);

        /// <summary>
        /// How an option shows on its button.
        /// </summary>
        [System.Serializable]
        public class Style
        {
            public string name = "";
        }

        /// <summary>
        /// An option as set on an inventory or an item. The id is what the option callbacks get
        /// back, such as GridInventoryDemo02's Split (123) and Drop (456).
        /// </summary>
        [System.Serializable]
        public class Option
        {
            public int id = 0;
            public Style style = new Style();
        }

        [SerializeField]
        private RectTransform _container = null;
        // Kept inactive; each option gets an active copy beside it.
        [SerializeField]
        private Button _buttonTemplate = null;

        private static GridInventoryItemOptions _singleton = null;
        private bool _initialized = false;

        // Internal fields
        private ResultDelegate _callback = null;
        private GridInventoryItem _item = null;
        private List<Button> _buttons = new List<Button>();
        private bool _openedThisFrame = false;
        private static bool _open = false;

        /// <summary>
        /// Return singelton. Return null if not found.
        /// </summary>
        public static GridInventoryItemOptions singleton
        {
            get
            {
                if (_singleton == null)
                {
                    // Prefers an instance already in the scene; otherwise one is created from
                    // Resources.
                    _singleton = Object.FindFirstObjectByType<GridInventoryItemOptions>(FindObjectsInactive.Include);
                    if (_singleton == null) LoadFromResources();
                    if (_singleton != null) _singleton.Initialize();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// Return true if the panel is open. It stays true until the frame after it closes, so the
        /// click that closed it is not taken as a new click on an item.
        /// </summary>
        public static bool isOpen
        {
            get
            {
                return _open;
            }
        }

        private void Awake()
        {
            Initialize();
        }

        private static void LoadFromResources()
        {
            if (_singleton == null)
            {
                var _results = Resources.LoadAll<GridInventoryItemOptions>("");
                if (_results != null && _results.Length > 0)
                {
                    var _canvas = Object.FindFirstObjectByType<Canvas>();
                    if (_canvas != null)
                    {
                        // Placed under the first canvas found, so the panel shows in that canvas.
                        _singleton = Instantiate(_results[0], _canvas.transform);
                        _singleton.Initialize();
                    }
                }
            }
        }

        private void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            _buttonTemplate.gameObject.SetActive(false);
            // The object stays active so the closing coroutine can run; only the container is
            // hidden.
            _container.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        private void OnDestroy()
        {
            if (_singleton == this)
            {
                _singleton = null;
            }
        }

        private void Update()
        {
            // The click that opened the panel this frame is not a click outside it.
            if (_container.gameObject.activeSelf && !_openedThisFrame && GridInventoryInput.singleton.primaryPointerClicked && !IsPointerOverPanel())
            {
                Close(Result.Canceled, -1);
            }
        }

        private void LateUpdate()
        {
            _openedThisFrame = false;
        }

        /// <summary>
        /// Open the panel by the item, with one button per option, labelled from its style.
        /// </summary>
        public void Open(GridInventoryItem item, Dictionary<int, Style> options, ResultDelegate callback)
        {
            _open = true;
            _openedThisFrame = true;
            _callback = callback;
            _item = item;

            ClearButtons();
            RectTransform template = _buttonTemplate.GetComponent<RectTransform>();
            foreach (KeyValuePair<int, Style> option in options)
            {
                Button button = Instantiate(_buttonTemplate, template.parent);
                // Named after its label, so the button can be told apart in the hierarchy.
                button.name = option.Value.name;
                button.gameObject.SetActive(true);
                button.GetComponentInChildren<TextMeshProUGUI>(true).text = option.Value.name;
                // Each button sits one template height below the one before.
                button.GetComponent<RectTransform>().anchoredPosition = template.anchoredPosition + new Vector2(0.0f, -_buttons.Count * template.sizeDelta.y);
                int id = option.Key;
                button.onClick.AddListener(() => Close(Result.Selected, id));
                _buttons.Add(button);
            }

            // The panel's top-left corner goes to the item's top-right corner, so the item stays
            // in sight. The item's rect is its base size, so one cell is its width over baseWidth.
            float cellSize = item.rectTransform.sizeDelta.x / item.baseWidth;
            _container.pivot = new Vector2(0.0f, 1.0f);
            _container.position = item.rectTransform.position + new Vector3(item.GetSize().x * cellSize * item.rectTransform.lossyScale.x, 0.0f, 0.0f);

            // Moved last among its siblings so it draws over the other UI.
            transform.SetAsLastSibling();
            _container.gameObject.SetActive(true);
        }

        private void Close(Result result, int selectedOption)
        {
            _container.gameObject.SetActive(false);
            ClearButtons();
            if (_callback != null)
            {
                _callback(_item, result, selectedOption);
                // Cleared so a second click cannot call the callback again.
                _callback = null;
            }
            _item = null;
            StartCoroutine(SetStatus());
        }

        private void ClearButtons()
        {
            for (int i = 0; i < _buttons.Count; i++)
            {
                if (_buttons[i] != null) Destroy(_buttons[i].gameObject);
            }
            _buttons.Clear();
        }

        private bool IsPointerOverPanel()
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = GridInventoryInput.singleton.primaryPointerPosition;
            List<RaycastResult> list = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, list);
            // Only the topmost hit (the first, index 0) counts; the panel or any of its buttons is inside.
            if (list.Count == 0) return false;
            for (Transform hit = list[0].gameObject.transform; hit != null; hit = hit.parent)
            {
                if (hit == _container) return true;
            }
            return false;
        }

        private IEnumerator SetStatus()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _open = false;
        }
    }
}
