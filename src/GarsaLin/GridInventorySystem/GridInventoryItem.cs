/*
 * Draws one inventory item as a UI element and holds its stack amount, cell size, rotation and
 * display settings. Awake caches the first child as the pivot (with its Image), anchors it to the
 * top-left corner and applies the default color. Each frame, Update eases the pivot toward the
 * normal or 90-degree pose, and moves the root RectTransform toward a target over a time
 * proportional to distance, unless the item is being dragged. Placing, removing and locating the
 * item are delegated to static GridInventory methods. Amount changes refresh the label and ask the
 * owning inventory to update its weight.
 */
namespace GarsaLin.GridInventorySystem
{
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    [RequireComponent(typeof(RectTransform))]
    public class GridInventoryItem : MonoBehaviour
    {
        public enum OptionsBehavior { Add, Replace }
        /// <summary>
        /// Rotated's value of 90 is used directly as the pivot's z angle in degrees in Update.
        /// </summary>
        public enum Rotation { Normal = 0, Rotated = 90 }

        [SerializeField] private string _id = "";
        [SerializeField] private string _description = "";
        [SerializeField] private int _price = 99;
        [SerializeField] private bool _infiniteStack = false;
        [SerializeField] private int _maxStack = 1;
        [SerializeField] private int _width = 1;
        [SerializeField] private int _height = 1;
        [SerializeField] private float _weight = 1;
        [SerializeField] private Color _defaultColor = Color.clear;
        [SerializeField] private Color _draggingColor = Color.clear;
        [SerializeField] private GameObject _objectPrefab = null;
        [SerializeField] private string[] _tags = null;
        [SerializeField] private TextMeshProUGUI _amountText = null;
        [SerializeField] private bool _customOptions = false;
        [SerializeField] private OptionsBehavior _optionsBehavior = OptionsBehavior.Add;
        [SerializeField] private GridInventoryItemOptions.Option[] _options = null;

        // Movement Settings
        private bool _canBeMoved = true;
        private Vector2 _moveTarget = Vector2.zero;
        private Vector2 _baseMoveTarget = Vector2.zero;
        /// <summary>
        /// Seconds of movement per screen unit, e.g. a 1000-unit move lasts 0.3 seconds.
        /// </summary>
        private float _timeToMoveOnScreenUnit = 0.0003f;

        // Private fields
        private GridInventory _inventory = null;
        private Image _image = null;
        private RectTransform _transform = null;
        private RectTransform _pivot = null;
        private int _amount = 1;
        private Rotation _rotation = Rotation.Normal;
        private Rotation _originalRotation = Rotation.Normal;
        private bool _moving = false;
        private bool _beingDragged = false;
        private float _moveTime = 0;
        private float _moveTimer = 0;

        [SerializeField]
        private GridItemProperties _CurGridItemData;

        // Public read-only accessors
        public string id { get { return _id; } }
        public string description { get { return _description; } }
        public int price { get { return _price; } }
        public bool infiniteStack { get { return _infiniteStack; } }
        public int maxStack { get { return _maxStack; } }

        public int width
        {
            get
            {
                // Dimensions swap while rotated: a 2x1 item reports width 1 and height 2.
                if (_rotation != Rotation.Normal) return _height;
                return _width;
            }
        }
        public int height
        {
            get
            {
                if (_rotation != Rotation.Normal) return _width;
                return _height;
            }
        }
        public float weight { get { return _weight; } }
        public Color defaultColor { get { return _defaultColor; } }
        public Color draggingColor { get { return _draggingColor; } }
        public GameObject objectPrefab { get { return _objectPrefab; } }
        public string[] tags { get { return _tags; } }
        public bool customOptions { get { return _customOptions; } }
        public OptionsBehavior optionsBehavior { get { return _optionsBehavior; } }
        public GridInventoryItemOptions.Option[] options { get { return _options; } }

        public int baseWidth { get { return _width; } }
        public int baseHeight { get { return _height; } }
        public GridInventory inventory { get { return _inventory; } }
        public RectTransform rectTransform { get { return _transform; } }
        public RectTransform pivot { get { return _pivot; } }
        public Rotation rotation { get { return _rotation; } }
        /// <summary>
        /// False while a timed move or a drag is in progress, even when _canBeMoved is true.
        /// </summary>
        public bool canBeMoved { get { return _canBeMoved && !_moving && !_beingDragged; } }
        public Rotation originalRotation { get { return _originalRotation; } }
        public bool beingDragged { get { return _beingDragged; } }
        public int amount { get { return _amount; } }
        /// <summary>
        /// Example: weight 0.5 with amount 4 gives 2.
        /// </summary>
        public float totalWeight { get { return _weight * _amount; } }

        public GridItemProperties CurGridItemData
        {
            get { return _CurGridItemData; }
        }

        #region Initialization
        private void Awake()
        {
            Initialize();
        }

        public void _Initialize()
        {
            Initialize();
        }

        /// <summary>
        /// Writes the serialized fields only in the editor outside play mode, and does nothing in
        /// play mode or in a build.
        /// </summary>
        public void _Initialize(string id, int w, int h, TextMeshProUGUI txt, Color bgColor)
        {
            if (!Application.isEditor || Application.isPlaying) return;

            _width = w;
            _height = h;
            _id = id;
            _amountText = txt;
            _defaultColor = bgColor;
        }

        private void Initialize()
        {
            // Requires at least one child. The first child carries the Image and is the part that
            // visually rotates.
            _pivot = transform.GetChild(0).GetComponent<RectTransform>();
            _transform = GetComponent<RectTransform>();
            _image = _pivot.GetComponent<Image>();

            // Anchor and pivot at (0,1) put the pivot's origin at the top-left corner, which is
            // the point it rotates around.
            _pivot.anchorMin = Vector2.up;
            _pivot.anchorMax = Vector2.up;
            _pivot.pivot = Vector2.up;
            _pivot.anchoredPosition = Vector2.zero;
            _SetColor(_defaultColor);
        }

        #endregion

        #region Inventory Interaction
        public bool PlaceInInventory(GridInventory inventory)
        {
            // Fails without calling Add when the item already belongs to this inventory; otherwise
            // returns GridInventory.Add's result.
            return inventory != null && _inventory != inventory && GridInventory.Add(inventory, this);
        }

        public bool PlaceInInventory(GridInventory inventory, int x, int y, Rotation rotation)
        {
            return inventory != null && _inventory != inventory && GridInventory.Add(inventory, this, x, y, false, rotation);
        }

        public void Rotate(Rotation rotation)
        {
            // Square items never change rotation, since turning them would not change their
            // footprint.
            if (_width == _height || rotation == _rotation) return;
            _rotation = rotation;
        }

        public void Rotate()
        {
            if (_rotation == Rotation.Rotated) Rotate(Rotation.Normal);
            else Rotate(Rotation.Rotated);
        }

        private void Update()
        {
            Quaternion _rot = _rotation == Rotation.Rotated ? Quaternion.Euler(0, 0, (float)Rotation.Rotated) : Quaternion.identity;
            // Turning 90 degrees about the top-left corner swings the graphic upward by its width.
            // Shifting it down by the root's width (sizeDelta.x) brings it back inside the item's
            // rectangle.
            Vector2 _pos = _rotation == Rotation.Rotated ? new Vector2(0, -_transform.sizeDelta.x) : Vector2.zero;

            // Lerp by 10 * deltaTime eases toward the target each frame, and the inequality checks
            // stop the writes once it is reached.
            if (_pivot.localRotation != _rot) _pivot.localRotation = Quaternion.Lerp(_pivot.localRotation, _rot, 10 * Time.deltaTime);
            if (_pivot.anchoredPosition != _pos) _pivot.anchoredPosition = Vector3.Lerp(_pivot.anchoredPosition, _pos, 10 * Time.deltaTime);
            
            // While dragged, the position is left to whatever is dragging, and no timed move
            // advances.
            if (!_beingDragged)
            {
                if (_transform.anchoredPosition != _moveTarget)
                {
                    // If the position differs from the target with no move running, e.g. after a
                    // drag ends, a new timed move starts from where the item now is.
                    if (_moving)
                    {
                        _moveTimer += Time.deltaTime;
                        float _progress = _moveTimer / _moveTime;

                        // Example: with _moveTime 0.3, a timer of 0.31 clamps progress to 1,
                        // restores the default color and ends the move.
                        if (_progress >= 1)
                        {
                            _progress = 1;
                            _SetColor(_defaultColor);
                            _moving = false;
                        }
                        _transform.anchoredPosition = Vector2.LerpUnclamped(_baseMoveTarget, _moveTarget, _progress);
                    }
                    else Move(_moveTarget);
                }
                else _moving = false;
            }
        }

        public Vector2Int GetSize(Rotation rotation)
        {
            if (rotation == Rotation.Rotated) return new Vector2Int(_height, _width);
            else return new Vector2Int(_width, _height);
        }

        /// <summary>
        /// Uses originalRotation, the rotation recorded by _SetInventory, not the current
        /// _rotation.
        /// </summary>
        public Vector2Int GetSize()
        {
            return GetSize(originalRotation);
        }

        public void Move(Vector2 position)
        {
            Move(position, false);
        }

        public void Move()
        {
            Move(_moveTarget, false);
        }

        /// <summary>
        /// jump snaps to the position at once. Otherwise a timed move starts, which Update advances
        /// each frame.
        /// </summary>
        public void Move(Vector2 position, bool jump)
        {
            if (jump)
            {
                _transform.anchoredPosition = position;
                _moveTarget = position;
                _baseMoveTarget = position;
                _moving = false;
            }
            else
            {
                // Starts from the current position, so a new target set mid-move continues from
                // where the item is.
                _baseMoveTarget = _transform.anchoredPosition;
                _moveTarget = position;
                // When the distance is zero, Update finds the item already at its target and just
                // clears _moving, so the zero duration is never divided by.
                float dist = Vector2.Distance(_baseMoveTarget, _moveTarget);
                _moveTime = dist * _timeToMoveOnScreenUnit;
                _moveTimer = 0;
                _moving = true;
            }
        }


        public void _SetDragStatus(bool status)
        {
            _beingDragged = status;
        }

        public void _SetInventory(GridInventory inventory, Rotation rotation)
        {
            _inventory = inventory;
            _originalRotation = rotation;
        }

        /// <summary>
        /// Inside an inventory, removal goes through GridInventory.Remove. Outside one, the object
        /// is only destroyed when destroy is true.
        /// </summary>
        public void Remove(bool destroy)
        {
            if (_inventory != null)
            {
                GridInventory.Remove(this, destroy);
            }
            else
            {
                if (destroy) Destroy(gameObject);
            }
        }

        public void _SetColor(Color color)
        {
            if (_image != null) _image.color = color;
        }

        public void _SetSize(float size)
        {
            // size is per cell, e.g. a 2x3 item at 50 becomes 100x150. Base dimensions are used
            // whatever the rotation, because the pivot's rotation provides the turned look.
            rectTransform.sizeDelta = new Vector2(_width, _height) * size;
            _pivot.sizeDelta = new Vector2(_width, _height) * size;
        }

        public void _SetPureSize(Vector2 size)
        {
            rectTransform.sizeDelta = size;
            _pivot.sizeDelta = size;
        }

        /// <summary>
        /// Takes any value without checks: 0 or less neither clamps nor removes the item, unlike
        /// ReduceAmount.
        /// </summary>
        public void SetAmount(int value)
        {
            _amount = value;
            AmountUpdated();
        }

        public void AddAmount(int value)
        {
            // Zero or negative values are ignored.
            if (value <= 0) return;
            _amount += value;
            AmountUpdated();
        }

        public void ReduceAmount(int value, bool destroyIfEmpty = true)
        {
            if (value <= 0) return;
            _amount -= value;
            AmountUpdated();

            // With destroyIfEmpty false, the item stays with an amount of 0 or less.
            if (_amount <= 0)
            {
                if (destroyIfEmpty) Remove(true);
            }
        }

        private void AmountUpdated()
        {
            // The label stays blank for an amount of 1 or less.
            if (_amountText != null) _amountText.text = _amount > 1 ? _amount.ToString() : "";
            if (_inventory != null) _inventory._UpdateWeight();
        }

        public Vector2Int GetCoordinates()
        {
            // Outside an inventory this returns (0,0), the same value as a real top-left cell.
            if (_inventory != null) return GridInventory.GetItemCoordinates(this);
            return Vector2Int.zero;
        }
        #endregion
    }
}
