// Stand-in for uGUI's InputField. There is no keyboard: the host sets `text`. Focus follows Unity:
// ActivateInputField (or selecting/clicking the field) focuses it at the next LateUpdate;
// DeactivateInputField (or deselecting) ends editing. The private flags keep uGUI's names
// (m_AllowInput, m_ShouldActivateNextUpdate), which subclasses reach by reflection.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler
    {
        [SerializeField] protected string m_Text = "";
        protected bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;

        public bool isFocused => m_AllowInput;

        public string text
        {
            get => m_Text;
            set => SetTextWithoutNotify(value);
        }

        public void SetTextWithoutNotify(string input) => m_Text = input ?? "";

        public void ActivateInputField() => m_ShouldActivateNextUpdate = true;

        public void DeactivateInputField() => m_AllowInput = false;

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
