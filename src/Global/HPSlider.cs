/*
 * Keeps a bar over a ControlUnit on screen and shows that unit's HP and MP as fractions. SetTarget
 * binds the unit and sets the bar's scale. Update then writes current/max values into the two
 * sliders each frame, and LateUpdate moves the bar to the unit's projected screen position. Both
 * per-frame steps do nothing until a target has been set.
 */
using Kernal;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Global
{
    public class HPSlider : MonoBehaviour
    {
        [SerializeField] Slider _MPSlider;
        [SerializeField] Image _HPSlider;

        public ControlUnit _TargetEnemyObject;
        private Camera _WorldCamera;
        private Camera _UICamera;
        private Slider _UISlider;
        public float HPPrefLength;
        public float HPPrefHeight;
        public TextMeshProUGUI ExtraText;

        private float _FloCurrentHP;
        private float _FloMaxHP;
        private float _FloCurrentMP;
        private float _FloMaxMP;

        Vector2 _CurOffset;
        Vector3 MeshSize; //网格大小
        bool _IsBlue = false;

        void Start()
        {
            // The Slider on this same object is the one that shows HP; the _HPSlider field is an
            // Image that is only recoloured.
            _UISlider = gameObject.GetComponent<Slider>();
            _WorldCamera = Camera.main;
            _UICamera = UIManager.Instance.UICamera;
        }

        void Update()
        {
            if (_TargetEnemyObject != null)
            {
                _UISlider.value = _FloCurrentHP / _FloMaxHP;
                _MPSlider.value = _FloCurrentMP / _FloMaxMP;
            }
        }

        void LateUpdate()
        {
            if (_TargetEnemyObject != null)
            {
                // The anchor is half the mesh height plus one world unit above the unit's pivot;
                // with MeshSize.y of 2 that is 2 units up. Depth is dropped so only screen x and y
                // place the bar.
                var pos = _WorldCamera.WorldToScreenPoint(_TargetEnemyObject.transform.position +
                    new Vector3(0, MeshSize.y / 2, 0) + Vector3.up);
                pos.z = 0;
                transform.position = pos;
            }
        }

        public void SetTarget(ControlUnit go, Vector2 offset)
        {
            // Unity's bool conversion rejects a destroyed unit as well as null, so the previous
            // target is kept.
            if (!go)
                return;

            _CurOffset = offset;
            _TargetEnemyObject = go;
            if (_TargetEnemyObject is ControlActor actor && actor.IsPlayer)
            {
                // Only player actors turn green; any other target keeps the image's current
                // colour.
                _HPSlider.color = Color.green;
            }
            transform.localScale = new Vector3(HPPrefLength, HPPrefHeight);
        }

        public void SetText(bool isOn, string text)
        {

            ExtraText.gameObject.SetActive(isOn);
            if (isOn)
            {
                ExtraText.text = text;
            }

        }

    }
}
