/*
 * Polls the mouse once per frame and turns button 0 (primary) and button 1 (secondary) into
 * one-frame flags that other code reads through the static singleton. Update copies Unity's down,
 * up and held states, then derives two more per button: a click, raised on release when the
 * pointer sits exactly where it was pressed, and a down-move, raised on the first frame the
 * pointer leaves the press position while still pressed. One instance is kept across scene loads;
 * the singleton getter finds or creates it on first use, and Remove destroys it and clears the
 * reference.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GarsaLin.GridInventorySystem
{
    public class GridInventoryInput : MonoBehaviour
    {
        /// <summary>
        /// Shared instance, set by Initialize and cleared by Remove; while it is null, the next
        /// singleton access searches the scene again and, failing that, creates a new object.
        /// </summary>
        private static GridInventoryInput _singleton;

        private Vector2 _primaryPointerPosition = Vector2.zero;
        private Vector2 _secondaryPointerPosition = Vector2.zero;
        private Vector2 _primaryPointerSavedPosition = Vector2.zero;
        private Vector2 _secondaryPointerSavedPosition = Vector2.zero;
        private bool _initialized;

        private bool _primaryPointerDown;
        private bool _primaryPointerDownMove;
        private bool _primaryPointerUp;
        private bool _primaryPointerHeld;
        private bool _primaryPointerClicked;

        private bool _secondaryPointerDown;
        private bool _secondaryPointerDownMove;
        private bool _secondaryPointerUp;
        private bool _secondaryPointerHeld;
        private bool _secondaryPointerClicked;

        private bool _primaryPointerClickCheck;
        private bool _secondaryPointerClickCheck;

        public static GridInventoryInput singleton
        {
            get
            {
                if(_singleton == null)
                {
                    _singleton = FindFirstObjectByType<GridInventoryInput>();
                    if(_singleton == null)
                    {
                        _singleton = new GameObject("GridInventoryInput").AddComponent<GridInventoryInput>();
                    }
                    // The reference is assigned before Initialize runs, so Initialize sees this
                    // instance as the singleton and, unless it is already initialized, marks it
                    // and keeps it across scene loads instead of destroying it.
                    _singleton.Initialize();
                }
                return _singleton;
            }
        }

        public Vector2 primaryPointerPosition
        {
            get { return _primaryPointerPosition; }
        }

        public bool primaryPointerDown
        {
            get { return _primaryPointerDown; }
        }

        public bool primaryPointerDownMove
        {
            get { return _primaryPointerDownMove; }
        }

        public bool primaryPointerUp
        {
            get { return _primaryPointerUp; }
        }

        public bool primaryPointerHeld
        {
            get { return _primaryPointerHeld; }
        }

        public bool primaryPointerClicked
        {
            get { return _primaryPointerClicked; }
        }

        public Vector2 secondaryPointerPosition
        {
            get { return _secondaryPointerPosition; }
        }

        public bool secondaryPointerDown
        {
            get { return _secondaryPointerDown; }
        }

        public bool secondaryPointerDownMove
        {
            get { return _secondaryPointerDownMove; }
        }

        public bool secondaryPointerUp
        {
            get { return _secondaryPointerUp; }
        }

        public bool secondaryPointerHeld
        {
            get { return _secondaryPointerHeld; }
        }

        public bool secondaryPointerClicked
        {
            get { return _secondaryPointerClicked; }
        }

        /// <summary>
        /// Returns the position saved at the last primary press, not the position where the move
        /// was detected; together with primaryPointerPosition it gives the start and current point
        /// of a drag.
        /// </summary>
        public Vector2 primaryPointerDownMovePosition
        {
            get { return _primaryPointerSavedPosition; }
        }

        public Vector2 secondaryPointerDownMovePosition
        {
            get { return _secondaryPointerSavedPosition; }
        }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// A second instance that reaches here once a singleton is set destroys itself, so only the
        /// singleton is kept.
        /// </summary>
        private void Initialize()
        {
            if(_initialized == true || (_singleton != null && _singleton != this))
            {
                if(_singleton != this)
                {
                    Destroy(this.gameObject);
                }
                return;
            }
            _singleton = this;
            _initialized = true;
            // The object survives scene changes, so it stays until Remove destroys it.
            DontDestroyOnLoad(this.gameObject);
        }

        public static void Remove()
        {
            if(_singleton != null)
            {
                Destroy(_singleton.gameObject);
            }
            _singleton = null;
        }

        private void Update()
        {
            _primaryPointerPosition = Input.mousePosition;
            // Both pointers read the same mouse position; only the button index differs, and each
            // button keeps its own saved press position.
            _secondaryPointerPosition = Input.mousePosition;
            _primaryPointerDown = Input.GetMouseButtonDown(0);
            _primaryPointerUp = Input.GetMouseButtonUp(0);
            _primaryPointerHeld = Input.GetMouseButton(0);
            _secondaryPointerDown = Input.GetMouseButtonDown(1);
            _secondaryPointerUp = Input.GetMouseButtonUp(1);
            _secondaryPointerHeld = Input.GetMouseButton(1);
            // The derived flags are cleared at the start of every frame, so each is true for at
            // most one frame.
            _primaryPointerClicked = false;
            _secondaryPointerClicked = false;
            _primaryPointerDownMove = false;
            _secondaryPointerDownMove = false;

            // A press starts the click check and records where it happened; on that frame the
            // current position equals the saved one, so no down-move is raised.
            if (_primaryPointerDown)
            {
                _primaryPointerClickCheck = true;
                _primaryPointerSavedPosition = _primaryPointerPosition;
            }
            if (_primaryPointerUp)
            {
                // A click compares only the press and release positions and ignores the click
                // check. Example: press at (100, 200), drag to (130, 200), which raises down-move,
                // then release back at (100, 200): clicked is still true. Any one-pixel difference
                // at release gives no click.
                if(_primaryPointerSavedPosition == _primaryPointerPosition)
                {
                    _primaryPointerClicked = true;
                }
                _primaryPointerClickCheck = false;
            }
            // Clearing the check here makes down-move fire once per press; on a release frame the
            // check has already been cleared, so a release never raises it.
            if (_primaryPointerClickCheck && _primaryPointerSavedPosition != _primaryPointerPosition)
            {
                _primaryPointerDownMove = true;
                _primaryPointerClickCheck = false;
            }

            if (_secondaryPointerDown)
            {
                _secondaryPointerClickCheck = true;
                _secondaryPointerSavedPosition = _secondaryPointerPosition;
            }
            if (_secondaryPointerUp)
            {
                if (_secondaryPointerSavedPosition == _secondaryPointerPosition)
                {
                    _secondaryPointerClicked = true;
                }
                _secondaryPointerClickCheck = false;
            }
            if (_secondaryPointerClickCheck && _secondaryPointerSavedPosition != _secondaryPointerPosition)
            {
                _secondaryPointerDownMove = true;
                _secondaryPointerClickCheck = false;
            }
        }

        /// <summary>
        /// Raycasts through all raycasters registered with the current EventSystem at the given
        /// screen position and returns the GameObject of the first result whose index field is 0,
        /// or null when nothing is hit or none matches. EventSystem.current must be set when this
        /// is called.
        /// </summary>
        private GameObject GetElementUnderPointer(Vector2 position)
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = position;
            List<RaycastResult> outList = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerEventData, outList);
            if(outList.Count > 0)
            {
                for (int i = 0; i < outList.Count; i++)
                {
                    if (outList[i].index == 0.0f)
                    {
                        return outList[i].gameObject;
                    }
                }
            }
            return null;
        }
    }
}
