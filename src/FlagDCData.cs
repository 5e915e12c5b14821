using UnityEngine;
using UnityEngine.Events;

/// <summary>One flag of the dancer card grid and what a click on it does.</summary>
public class FlagDCData
{
    public Texture flagTexture;
    public string name;
    public UnityAction<string> callbackClicked;
}
