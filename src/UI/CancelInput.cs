using _ValsaDex.Scripts.Scriptable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Makes the cancel input press this button, but only when this object is the most recent
    /// active, cancelable entry in the selection history.
    /// </summary>
    public class CancelInput : MonoBehaviour
    {
        [SerializeField]
        private InputReaderSo inputReaderSo;
        private SelectableObject _selectableObjects;
        private Button _button;

        private void Awake()
        {
            _selectableObjects = GetComponent<SelectableObject>();
            _button = GetComponent<Button>();
        }

        private void OnEnable()
        {
            inputReaderSo.OnCancelEvent += OnCancelInput;
        }

        private void OnCancelInput()
        {
            // Cancel is ignored while a confirmation window is open, so that window handles it.
            if (ConfirmationWindowUI.Instance.IsConfirmationUp)
            {
                return;
            }
            
            GameObject[] selectedHistory = 
                UIController.Instance.LastSelectedHistory;

            // Walks back from the newest entry. The first valid cancelable entry decides: if it is
            // another object the loop stops; if it is this one the button is clicked.
            for (int i = selectedHistory.Length - 1; i >= 0; i--)
            {
                if (selectedHistory[i] != null &&
                    selectedHistory[i].activeSelf &&
                    selectedHistory[i].activeInHierarchy &&
                    selectedHistory[i].GetComponent<SelectableObject>() &&
                    selectedHistory[i].GetComponent<SelectableObject>().isCancelable)
                {
                    if (selectedHistory[i] != _selectableObjects.gameObject)
                    {
                        break;
                    }
                    _button.onClick.Invoke();
                }
            }
        }

        private void OnDisable()
        {
            inputReaderSo.OnCancelEvent -= OnCancelInput;
        }
    }
}
