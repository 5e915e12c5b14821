/*
 * A list entry that, in Start, applies the localization id and texture from its public fields to
 * its label and image.
 */
using UnityEngine;
using Localization;
using UnityEngine.UI;

public class DeviceItem : MonoBehaviour
{
    [Header("Setup")]
    [SerializeField]
    LocalizedText _deviceNameText;
    [SerializeField]
    RawImage _image;

    [Header("Buttons")]
    [SerializeField]
    public Button deviceButton;

    /// <summary>
    /// locId and deviceTexture must be set before Start runs; they are read only once there.
    /// </summary>
    [HideInInspector]
    public int locId;

    [HideInInspector]
    public Texture deviceTexture;

    private void Start()
    {
        _deviceNameText.SetLocId(locId);
        _image.texture = deviceTexture;
    }
}
