using UnityEngine;

/// <summary>
/// Shop tabs handler.
/// </summary>
public class ShopTabsHandler : MonoBehaviour {

    /// <summary>
    /// Empty Unity callbacks; this component holds no state.
    /// </summary>
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
