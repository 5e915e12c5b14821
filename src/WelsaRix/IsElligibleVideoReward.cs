/*
 * Serializable, field-only containers for video-reward data: the seen-ad count paired with a
 * wallet, the reward per video, and two eligibility flags nested under IsElligibleVideoReward.
 */
using System;
using UnityEngine;

namespace WelsaRix
{
    [Serializable]
    public class VideoRewards
    {
        public VideoRewardParam videoRewards;
        public Wallet wallet;
    }

    [Serializable]
    public class VideoRewardParam
    {
        public int adVideoSeenCount;
    }

    [Serializable]
    public class VideoReward
    {
        public int nbVideo;
        public int videoRewardAmount;
    }
    
    [Serializable]
    public class IsElligibleVideoReward
    {
        /// <summary>
        /// The field shares its type's name, and serializers map by field name, so both must match
        /// the payload key.
        /// </summary>
        public isEligibleForVideoAd isEligibleForVideoAd;
    }

    [Serializable]
    public class isEligibleForVideoAd
    {
        public bool seenVideoAdEligibility;
        public bool coinBalanceEligibility;
    }
}
