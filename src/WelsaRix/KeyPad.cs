/*
 * Numeric keypad that builds a code of up to six digits in a Text. Each number button types its
 * index in the array. Back removes the last character. The validation button is enabled only while
 * the text is non-empty and calls OnValidate. The Code property reads and writes the text
 * directly; its setter refreshes the validation button but does not apply the six-character limit.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelsaRix{
	public class KeyPad : MonoBehaviour {
	    #region Attributes

	    #region TO SETUP

	   [SerializeField]
	    Button[] _numberBtn;

	    [SerializeField]
	    Button _backBtn;

	    [SerializeField]
	    Text _text;

	    [SerializeField]
	    Button _validationBtn;

	    #endregion

	    /// <summary>
	    /// Maps each number button to the digit string it types, filled in Start.
	    /// </summary>
	    Dictionary<Button, string> buttonNumber = new Dictionary<Button, string>();

	    /// <summary>Called when the validation button is tapped; the typed code is Code.</summary>
	    public UnityAction OnValidate;

	    /// <summary>The code typed so far.</summary>
	    public string Code
	    {
	        get { return _text.text; }
	        // Keeps the validation button in step when code is set from outside.
	        set { _text.text = value; _CheckValidation(); }
	    }

	    #endregion

	    #region Unity
	    void Start()
	    {
	        //-NUMBERS
	        for (int i = 0; i < _numberBtn.Length; i++)
	        {
	            Button btn = _numberBtn[i];

	            // The digit is the button's array position, so the button at index 3 types "3".
	            buttonNumber[btn] = i.ToString();
	            BasicFunc.AddButtonEvent(btn, (Button thisBtn) => { _CheckLengthInput(thisBtn); });
	        }

	        //-BACK
	        _backBtn.onClick.AddListener(() =>{_BackBtnValidation();});

	        _validationBtn.onClick.AddListener(() => { if (OnValidate != null) OnValidate(); });
	        // Sets the initial button state from whatever text the field starts with.
	        _CheckValidation();
	    }
	    #endregion

	    #region Attribute_Func
	    void _CheckLengthInput(Button keyboardBtn)
	    {
	        // At six characters the digit is ignored and the limit sound plays instead.
	        if(_text.text.Length < 6)
	        {
	            _text.text += buttonNumber[keyboardBtn];
	            AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardType, 1f);
	            _CheckValidation();
	        }
	        else
	        {
	            AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardLimit, 1f);    
	        }
	    }


	    void _BackBtnValidation()
	    {
	        // On empty text nothing is removed, but the delete sound still plays.
	        if(_text.text != string.Empty)
	        {
	            _text.text = _text.text.Substring(0, (_text.text.Length - 1) );
	            _CheckValidation();
	        }
	        AudioManagerScript.Instance.Play(SoundIDEnum.KeyboardDel, 1f);
	    }


	    void _CheckValidation()
	    {
	        _validationBtn.interactable = _text.text.Length > 0;
	    }
	    #endregion
	}
}
