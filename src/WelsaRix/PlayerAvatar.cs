/*
 * Shows the current player's avatar in the RawImage on the same object. It loads the image on
 * enable and whenever the player changes, releasing the previous resource through the path that
 * the load returned. On a download-sort signal it queues the current avatar if it is not yet
 * stored, and when that avatar finishes downloading it reloads it. Event handlers are registered
 * in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace WelsaRix
{
    [RequireComponent(typeof(RawImage))]
    public class PlayerAvatar : MonoBehaviour
    {
        private RawImage _avatar;
        private string _avatarPath;
    
        void Awake()
        {
            _avatar = GetComponent<RawImage>();
        }
    
        void Start()
        {
            EventManager.Instance.RegisterEvent(this, EventSignal.PlayerChanged, _OnPlayerAvatarUpdated);
            EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloadSort, _OnAvatarDownloadSortOneAvatar);
            EventManager.Instance.RegisterEvent(this, EventSignal.AvatarDownloaded, _OnAvatarDownloaded);
        }
        
        void OnEnable()
        {
            // OnEnable first runs before Start registers the handlers, so the avatar is loaded
            // directly here.
            _OnPlayerAvatarUpdated(null);            
        }
        
        void _OnPlayerAvatarUpdated (object info)
        {
            //! Clear existing one first
            if (_avatarPath != null)
            {
                ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath, false);
            }
            
            _avatarPath = AvatarPlayerData.Instance.LoadAvatarAsync(AppCoreDatas.Instance.AvatarID.ToString(), _avatar);
        }
        
        void OnDestroy()
        {
            EventManager.Instance.UnregisterEvent(this);
            ResourceManager.Instance.DestroyResource(ResourceManager.avatarGroupId, _avatarPath);
        }
        
        void _OnAvatarDownloadSortOneAvatar (object arg)
        {
            int avatarId = AppCoreDatas.Instance.AvatarID;
            // Avatars already stored need no download.
            if (AvatarPlayerData.Instance.AvatarExistInFolder(avatarId.ToString()))
            {
                return;
            }
            
            List <int> avatarIdAsList = new List <int> ();
            avatarIdAsList.Add(avatarId);
            
            // Hands a one-element list holding only the current player's id to the download
            // manager.
            DownloadManager.Instance.DownloadAvatarsSetSortValues(avatarIdAsList);
        }
        
        void _OnAvatarDownloaded (object arg)
        {
            // The argument is expected to be the downloaded avatar's id as a string; anything else
            // is ignored.
            var avatar = arg as string;
            if (avatar == null)
            {
                return;
            }
            
            // Only a download for the current player's id causes a reload.
            if (avatar == AppCoreDatas.Instance.AvatarID.ToString())
            {
                _OnPlayerAvatarUpdated(null);
            }
        }
    }
}
