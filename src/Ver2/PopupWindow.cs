using System.Collections.Generic;
using Samoyed.UI;
using UnityEngine;

namespace Ver2
{
    /// <summary>
    /// A window over the screen: Open pushes its CanvasGroup as a focus context, Close pops it and
    /// gives the focus back to what held it before. Derived windows fill themselves in OpenInternal.
    /// </summary>
    public class PopupWindow : MonoBehaviour
    {
        public ModalWindow Modal;

        GameObject PrevFocus;

        public void Open()
        {
            PrevFocus = InputHandler.Focused;
            FocusStack.Push(GetComponent<CanvasGroup>(), true);
            OpenInternal();
        }

        protected virtual void OpenInternal()
        {
            var element = GetComponent<UIElement>();
            if (element && InputHandler.IsPad) element.TriggerFocus();
        }

        public virtual void Close()
        {
            if (FocusStack.Top == GetComponent<CanvasGroup>())
                FocusStack.Pop();
            else
                gameObject.SetActive(false);

            if (PrevFocus && PrevFocus.activeInHierarchy)
                InputHandler.Focused = PrevFocus;
            else if (FocusStack.Top && FocusStack.Top.GetComponent<UIElement>())
                FocusStack.Top.GetComponent<UIElement>().TriggerFocus();
        }
    }

    /// <summary>
    /// A message box: a text and one button (close) or two (confirm, cancel), each label an i18n key
    /// with its parameters. Confirm runs the callback, which closes the box itself (FocusStack.Pop);
    /// without a callback, or on cancel, the box just closes.
    /// </summary>
    public class ModalWindow : MonoBehaviour
    {
        public I18nLabel Desc;
        public I18nLabel ConfirmLabel;
        public I18nLabel CancelLabel;
        public GameObject CancelButton;

        System.Action OnConfirm;

        public void Init(System.Action onConfirm, string desc, Dictionary<string, string> descParam,
            string confirm, Dictionary<string, string> confirmParam, string cancel, Dictionary<string, string> cancelParam)
        {
            OnConfirm = onConfirm;
            SetLabel(Desc, desc, descParam);
            SetLabel(ConfirmLabel, confirm, confirmParam);
            CancelButton.SetActive(cancel != null);
            if (cancel != null) SetLabel(CancelLabel, cancel, cancelParam);
            FocusStack.Push(GetComponent<CanvasGroup>(), true);
            var element = GetComponent<UIElement>();
            if (element && InputHandler.IsPad) element.TriggerFocus();
        }

        public void Init(string desc, Dictionary<string, string> descParam, string close, Dictionary<string, string> closeParam)
        {
            Init(null, desc, descParam, close, closeParam, null, null);
        }

        public void Confirm()
        {
            if (OnConfirm != null) OnConfirm();
            else Cancel();
        }

        public void Cancel()
        {
            if (FocusStack.Top == GetComponent<CanvasGroup>()) FocusStack.Pop();
        }

        static void SetLabel(I18nLabel label, string key, Dictionary<string, string> param)
        {
            label.text = key;
            label.SetBuildParam(param ?? new Dictionary<string, string>());
        }
    }
}
