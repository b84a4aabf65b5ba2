// Stand-in for uGUI's InputField. There is no keyboard: the host sets `text`. Focus follows Unity:
// ActivateInputField (or selecting/clicking the field) focuses it at the next LateUpdate;
// DeactivateInputField (or deselecting) ends editing and raises onEndEdit. The private flags keep
// uGUI's names (m_AllowInput, m_ShouldActivateNextUpdate), which subclasses reach by reflection.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        protected bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int characterLimit { get; set; }
        public bool isFocused => m_AllowInput;

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == (value ?? "")) return;
                SetTextWithoutNotify(value);
                onValueChanged.Invoke(m_Text);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            input ??= "";
            m_Text = characterLimit > 0 && input.Length > characterLimit ? input.Substring(0, characterLimit) : input;
        }

        public void ActivateInputField() => m_ShouldActivateNextUpdate = true;

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            onEndEdit.Invoke(m_Text);
        }

        protected virtual void LateUpdate()
        {
            if (!m_ShouldActivateNextUpdate) return;
            if (!isFocused) m_AllowInput = true;
            m_ShouldActivateNextUpdate = false;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();

        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (isFocused) eventData.Use();
        }
    }
}
