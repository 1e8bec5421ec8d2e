/*
 * A modal dialog that lets the user pick a whole-number amount with a slider and +/- buttons. It
 * reports Confirmed with the chosen amount, or Canceled with 0, to a one-shot callback, together
 * with the reason integer the caller passed in. The static singleton accessor first looks for an
 * instance in the scene, inactive ones included; failing that, it instantiates the first Resources
 * prefab under the first Canvas it finds, and then initializes it. Open sets the range, clamps the
 * default, shows the container and draws it on top. Confirm and Cancel hide it, call and clear the
 * callback, and clear the static open flag only after two end-of-frame waits.
 */
namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using System.Collections;

    public class GridInventoryAmountSelector : MonoBehaviour
    {
        public enum Result { Canceled, Confirmed }
        /// <summary>
        /// reason is the value given to Open, handed back unchanged so that one callback can tell
        /// different requests apart.
        /// </summary>
        public delegate void ResultDelegate(Result result, int amount, int reason);

        [SerializeField]
        private RectTransform _container = null;
        [SerializeField]
        private Slider _slider = null;
        [SerializeField]

        private TextMeshProUGUI _amountText = null;
        [SerializeField]
        private TextMeshProUGUI _titleText = null;
        [SerializeField]
        private Button _buttonAdd = null;
        [SerializeField]
        private Button _buttonReduce = null;
        [SerializeField]
        private Button _buttonConfirm = null;
        [SerializeField]
        private Button _buttonCancel = null;

        private static GridInventoryAmountSelector _singleton = null;
        private bool _initialized = false;

        // Internal fields
        private ResultDelegate _callback = null;
        private int _reason = 0;
        /// <summary>
        /// Static, so isOpen reflects the dialog as a whole rather than one instance.
        /// </summary>
        private static bool _open = false;

        /// <summary>
        /// Return singelton. Return null if not found.
        /// </summary>
        public static GridInventoryAmountSelector singleton
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed instance as null, so a
                // destroyed singleton triggers a fresh lookup.
                if (_singleton == null)
                {
                    _singleton = Object.FindFirstObjectByType<GridInventoryAmountSelector>(FindObjectsInactive.Include);
                    // LoadFromResources sets _singleton itself; it stays null when there is no
                    // prefab or no Canvas.
                    if (_singleton == null) LoadFromResources();
                    // Initialize is guarded by _initialized, so the repeat call after
                    // LoadFromResources does nothing.
                    if (_singleton != null) _singleton.Initialize();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// Return true if the dialog is open.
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
                // An empty path searches all Resources folders, and only the first match is used.
                var _results = Resources.LoadAll<GridInventoryAmountSelector>("");
                if (_results != null && _results.Length > 0)
                {
                    var _canvas = Object.FindFirstObjectByType<Canvas>();
                    if (_canvas != null)
                    {
                        _singleton = Instantiate(_results[0], _canvas.transform);
                        _singleton.Initialize();
                    }
                }
            }
        }

        private void Initialize()
        {
            // Awake, the singleton getter and LoadFromResources can all reach this, so the flag
            // makes the setup run once.
            if (_initialized) return;
            _initialized = true;
            _slider.wholeNumbers = true;
            // Only the inner container is hidden. The root object stays active so that
            // StartCoroutine in Confirm and Cancel can run.
            _container.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        private void Start()
        {
            _buttonAdd.onClick.AddListener(Add);
            _buttonReduce.onClick.AddListener(Reduce);
            _buttonConfirm.onClick.AddListener(Confirm);
            _buttonCancel.onClick.AddListener(Cancel);
            _slider.onValueChanged.AddListener(AmountUpdated);
        }

        private void OnDestroy()
        {
            // Clears the static reference only when it points at this instance, so destroying a
            // duplicate keeps the live one.
            if (_singleton ==  this)
            {
                _singleton = null;
            }
        }

        /// <summary>
        /// Open the dialog with the given propreties.
        /// </summary>
        public void Open(string title, int defaultAmount, int minAmount, int maxAmount, ResultDelegate callback, int reason = 0)
        {
            _open = true;
            _callback = callback;
            _reason = reason;

            _titleText.text = title;

            // Example: min 5 and max 3 become 3..3, and a default of 10 is then clamped to 3.
            if (minAmount > maxAmount) minAmount = maxAmount;
            defaultAmount = Mathf.Clamp(defaultAmount, minAmount, maxAmount);

            _slider.minValue = minAmount;
            _slider.maxValue = maxAmount;
            _slider.value = defaultAmount;
            // Called explicitly because assigning the value the slider already holds raises no
            // onValueChanged.
            AmountUpdated();

            // Drawing order follows sibling order, so the last sibling renders above its siblings.
            transform.SetAsLastSibling();
            _container.gameObject.SetActive(true);
        }

        private void AmountUpdated(float value)
        {
            AmountUpdated();
        }

        private void AmountUpdated()
        {
            // Shows current over maximum, e.g. a value of 4 with a maximum of 10 gives "4/10".
            _amountText.text = ((int)_slider.value).ToString() + "/" + ((int)_slider.maxValue).ToString();
        }

        private void Add()
        {
            if (_slider.value >= _slider.maxValue) return;
            // SetValueWithoutNotify skips onValueChanged, so the label is refreshed by hand on the
            // next line.
            _slider.SetValueWithoutNotify(_slider.value + 1);
            AmountUpdated();
        }

        private void Reduce()
        {
            // Steps by 1 and stops at the slider minimum.
            if (_slider.value <= _slider.minValue) return;
            _slider.SetValueWithoutNotify(_slider.value - 1);
            AmountUpdated();
        }

        private void Confirm()
        {
            _container.gameObject.SetActive(false);
            // The callback is cleared after it is called, so a later Confirm or Cancel without a
            // new Open reports nothing.
            if (_callback != null)
            {
                _callback(Result.Confirmed, (int)_slider.value, _reason);
                _callback = null;
            }
            StartCoroutine(SetStatus());
        }

        private void Cancel()
        {
            _container.gameObject.SetActive(false);
            if (_callback != null)
            {
                // Cancel always reports 0, whatever the slider shows.
                _callback(Result.Canceled, 0, _reason);
                _callback = null;
            }
            StartCoroutine(SetStatus());
        }

        /// <summary>
        /// The flag becomes false at the end of the frame after the click, so code that checks
        /// isOpen during the click frame still sees the dialog as open.
        /// </summary>
        private IEnumerator SetStatus()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _open = false;
        }
    }
}
