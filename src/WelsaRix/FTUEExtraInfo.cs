using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelsaRix
{
    /// <summary>
    /// The instruction bubble of a tutorial step. FTUEBackgroundView moves it into its highlighted
    /// zone; MoveBack returns it, hidden, to the view it belongs to.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class FTUEExtraInfo : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private Button _button;

        [HideInInspector]
        public GameObject originalParentObj;

        /// <summary>The instruction shown, and what its button does.</summary>
        public void Set(string text, UnityAction onClick)
        {
            _text.text = text;
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(onClick);
        }

        public void MoveBack()
        {
            gameObject.SetActive(false);
            BasicFunc.SetParent(gameObject, originalParentObj);
        }
    }
}
