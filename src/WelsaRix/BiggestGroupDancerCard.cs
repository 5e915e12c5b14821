/*
 * A dancer card showing the largest group size the player danced in, beside a player label whose
 * wording depends on the current language and on that count.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
    public class BiggestGroupDancerCard : DancerCard
    {
        [SerializeField]
        private Text _biggestGroup;

        [SerializeField]
        private LocalizedText _playerLabel;

        public override void DancerCardLoadDatas()
        {
            int biggestGroup = AppCoreDatas.Instance.BiggestGroupDancedIn;
            LocalizationManager localManager = LocalizationManager.Instance;

            string playerNumber = string.Empty;

            // The language name is compared in lower case, and Russian bypasses the localization
            // IDs in favour of three fixed word forms from _RussianLoc.
            if (localManager.CurrentLangage.ToLower() == "russian")
            {
                playerNumber = _RussianLoc(biggestGroup);
            }
            else if (localManager.CurrentLangage.ToLower() == "italian")
            {
                // Italian picks text 2935 for zero as well as for counts above one, and 2934 only
                // for one or negative values.
                int tidForLabel = (biggestGroup == 0 || biggestGroup > 1) ? 2935 : 2934;
                playerNumber = localManager.GetLocalizedString(tidForLabel);
            }
            else
            {
                // Other languages pick 2934 for 0 and 1 and 2935 from 2 up, so a count of 0 picks
                // 2934 here but 2935 in Italian.
                int tidForLabel = (biggestGroup > 1) ? 2935 : 2934;
                playerNumber = localManager.GetLocalizedString(tidForLabel);
            }

            _playerLabel.SetText(playerNumber);
            _biggestGroup.text = Utils.StringProcessor.FormatThousands(biggestGroup.ToString());
        }

        private string _RussianLoc(int numberPlayer)
        {
            if (numberPlayer == 0)
            {
                return "игроков";
            }
            else if (numberPlayer == 1)
            {
                return "игрок";
            }
            else if (numberPlayer >= 2 && numberPlayer <= 4)
            {
                return "игрока";
            }
            return "игроков";

        }
    }
}
