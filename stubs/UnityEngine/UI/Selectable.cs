// Stand-in for the Unity engine: the UI controls Selectable, Button and Slider.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool _Interactable = true;

        public bool interactable { get => _Interactable; set => _Interactable = value; }
    }

    /// <summary>
    /// Nothing clicks it but the host, which invokes onClick for an active, interactable button.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => _OnClick; set => _OnClick = value; }
    }

    /// <summary>
    /// The value is kept within [minValue, maxValue] and rounded when wholeNumbers is set; changing
    /// the range or wholeNumbers re-applies that. onValueChanged fires only when the value really
    /// changes, and never from SetValueWithoutNotify.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _MinValue = 0f;
        [SerializeField] private float _MaxValue = 1f;
        [SerializeField] private bool _WholeNumbers;
        [SerializeField] private float _Value;
        [SerializeField] private SliderEvent _OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => _OnValueChanged; set => _OnValueChanged = value; }

        public float minValue
        {
            get => _MinValue;
            set { _MinValue = value; Set(_Value, true); }
        }

        public float maxValue
        {
            get => _MaxValue;
            set { _MaxValue = value; Set(_Value, true); }
        }

        public bool wholeNumbers
        {
            get => _WholeNumbers;
            set { _WholeNumbers = value; Set(_Value, true); }
        }

        public float value
        {
            get => _Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float v = input < _MinValue ? _MinValue : (input > _MaxValue ? _MaxValue : input);
            if (_WholeNumbers)
            {
                v = MathF.Round(v);
            }
            if (v == _Value)
            {
                return;
            }
            _Value = v;
            if (notify)
            {
                _OnValueChanged?.Invoke(v);
            }
        }
    }
}
