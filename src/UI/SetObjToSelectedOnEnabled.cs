using UnityEngine;
using UnityEngine.EventSystems;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Gives controller focus to the configured object each time this component becomes enabled.
    /// </summary>
    public class SetObjToSelectedOnEnabled : MonoBehaviour
    {
        [SerializeField] private GameObject _gameObject;

        private void OnEnable()
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(_gameObject);
        }
    }
}
