/*
 * A scroller row holding a fixed number of avatar or flag items. Each SetData overload fills the
 * slots from a list starting at a given index, creating item instances when slots are missing and
 * keeping them for reuse. Slots past the end of the list get null, so those items hide.
 */
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine;

namespace WelsaRix
{
    public class GridContainerEditDC : EnhancedScrollerCellView
    {
        [SerializeField]
        private AvatarItem _avatarItemPrefab;

        [SerializeField]
        private FlagItem _flagItemPrefab;

        [Header("Avatar")]
        [SerializeField]
        private List<AvatarItem> _listDCAvatar = new List<AvatarItem>();

        [Header("Flag")]
        [SerializeField]
        private List<FlagItem> _listDCFlag = new List<FlagItem>();

        #region Set Data

        public void SetData(ref List<AvatarDCData> data, int startingIndex, int maxObjectInGrid)
        {
            for (int i = 0; i < maxObjectInGrid; i++)
            {
                // Creates only the missing slots, so a row holding 2 items that is asked for 4
                // adds 2 more.
                if (i > _listDCAvatar.Count - 1 || _listDCAvatar.Count == 0)
                {
                    var instance = Instantiate(_avatarItemPrefab);
                    BasicFunc.SetParent(instance.gameObject, gameObject);
                    _listDCAvatar.Add(instance);
                }

                // With 9 items, the row starting at index 8 fills slot 0 with item 8 and hides
                // slots 1 to 3.
                _listDCAvatar[i].Initialize(startingIndex + i < data.Count ? data[startingIndex + i] : null);
            }
        }

        public void SetData(ref List<FlagDCData> data, int startingIndex, int maxObjectInGrid)
        {
            for (int i = 0; i < maxObjectInGrid; i++)
            {
                if (i > _listDCFlag.Count - 1 || _listDCFlag.Count == 0)
                {
                    var instance = Instantiate(_flagItemPrefab);
                    BasicFunc.SetParent(instance.gameObject, gameObject);
                    _listDCFlag.Add(instance);
                }

                // The same slot filling as the avatar overload, kept in a separate list of flag
                // items.
                _listDCFlag[i].Initialize(startingIndex + i < data.Count ? data[startingIndex + i] : null);
            }
        }

        #endregion Set Data
    }
}
