/*
 * Component exposing one LocalizedText field for price information text.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class IntroducPriceItem : MonoBehaviour
{
    public LocalizedText infoPriceText;
}
