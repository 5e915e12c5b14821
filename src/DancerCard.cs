/*
 * Base for dancer card panels, each refilling its data whenever it is enabled.
 */
using UnityEngine;

public abstract class DancerCard : MonoBehaviour
{
    public abstract void DancerCardLoadDatas();

    public void OnEnable()
    {
        DancerCardLoadDatas();
    }
}
