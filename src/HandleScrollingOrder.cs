/*
 * Moves this object last among its siblings, so the UI draws it above them.
 */
using UnityEngine;

public class HandleScrollingOrder : MonoBehaviour {

    public void SetSiblingAtFirst()
    {
        this.transform.SetAsLastSibling();
    }

}
