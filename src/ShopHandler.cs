/*
 * Turns on the bottom and header menus whenever this object is enabled; QuitShop deactivates the
 * object itself.
 */
using UnityEngine;

public class ShopHandler : MonoBehaviour
{
  [SerializeField]
  GameObject _bottomMenu;
  [SerializeField]
  GameObject _headerMenu;

  void OnEnable()
  {
    _bottomMenu.SetActive(true);
    _headerMenu.SetActive(true);
  }

  public void QuitShop()
  {
    gameObject.SetActive(false);
  }
}
