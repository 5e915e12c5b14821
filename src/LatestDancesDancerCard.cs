/*
 * A dancer card that, each time it is enabled, creates one LatestDanceItem per saved last dance
 * under a container, and destroys the container's children when disabled so rows do not pile up
 * across showings.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LatestDancesDancerCard : DancerCard
{
    public LatestDanceItem prefabLatestDance;
    public GameObject containerPrefabLatestDance;
    
    public override void DancerCardLoadDatas() {
        List<LastDancePlayed> lastDancesList = WelsaRix.DatasManager.Instance.playerSaveJson.lastDancesPlayed;

        for (int i = 0; i < lastDancesList.Count; i++)
        {
            LatestDanceItem latestDance = Instantiate(prefabLatestDance);
            BasicFunc.SetParent(latestDance.gameObject, containerPrefabLatestDance);
            var dance = lastDancesList[i];
            latestDance.SetValues(dance.date, dance.songTitle, dance.ranking, dance.score);
        }
    }

    // GESTION dU DESTROY
    public void OnDisable()
    {
        // Destroy is deferred to the end of the frame, so childCount stays the same during this
        // loop and every child is visited.
        for (int i = 0; i < containerPrefabLatestDance.transform.childCount; i++)
        {
            Destroy(containerPrefabLatestDance.transform.GetChild(i).gameObject);
        }
    }
}
