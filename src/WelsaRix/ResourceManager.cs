using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelsaRix
{
	/// <summary>
	/// Textures loaded from the download folder, kept by group and file name with a count of the
	/// images using them, so a texture is loaded once and freed when no image uses it.
	/// </summary>
	public class ResourceManager : Manager
	{
		public const int avatarGroupId = 0;
		public const int coversGroupId = 1;

		class Resource
		{
			public Texture2D texture;
			public int refCount;
		}

		private static ResourceManager s_instance;
		private readonly Dictionary<int, Dictionary<string, Resource>> _groups = new Dictionary<int, Dictionary<string, Resource>>();

		public static ResourceManager Instance
		{
			get { return s_instance; }
		}

		public override void Init()
		{
			s_instance = this;
		}

		/// <summary>
		/// Shows the file's texture in the image; returns the file name to give back to
		/// DestroyResource, or null when the file is not downloaded.
		/// </summary>
		public string LoadTextureAsync(int groupId, string fileName, RawImage image)
		{
			Dictionary<string, Resource> group = _GetGroup(groupId);
			Resource resource;
			if (!group.TryGetValue(fileName, out resource))
			{
				byte[] bytes = DownloadContentManager.Instance.LoadBinaryResource(fileName);
				if (bytes == null)
					return null;
				Texture2D texture = new Texture2D(2, 2);
				if (!texture.LoadImage(bytes))
				{
					Debug.LogError("ResourceManager: " + fileName + " is not an image");
					Object.Destroy(texture);
					return null;
				}
				resource = new Resource { texture = texture };
				group.Add(fileName, resource);
			}
			resource.refCount++;
			image.texture = resource.texture;
			return fileName;
		}

		/// <summary>
		/// One image less uses the texture; unless destroyNoRef is false, it is freed when none
		/// does.
		/// </summary>
		public void DestroyResource(int groupId, string fileName, bool destroyNoRef = true)
		{
			Dictionary<string, Resource> group = _GetGroup(groupId);
			Resource resource;
			if (fileName == null || !group.TryGetValue(fileName, out resource))
				return;
			if (resource.refCount > 0)
				resource.refCount--;
			if (destroyNoRef && resource.refCount == 0)
			{
				Object.Destroy(resource.texture);
				group.Remove(fileName);
			}
		}

		public int CountResourcesNoRef(int groupId)
		{
			return _GetGroup(groupId).Values.Count(r => r.refCount == 0);
		}

		public void DestroyAllResourcesNoRef(int groupId)
		{
			Dictionary<string, Resource> group = _GetGroup(groupId);
			foreach (var pair in group.Where(p => p.Value.refCount == 0).ToList())
			{
				Object.Destroy(pair.Value.texture);
				group.Remove(pair.Key);
			}
		}

		public void DestroyAllResourcesNoRef()
		{
			foreach (int groupId in _groups.Keys.ToList())
				DestroyAllResourcesNoRef(groupId);
		}

		private Dictionary<string, Resource> _GetGroup(int groupId)
		{
			Dictionary<string, Resource> group;
			if (!_groups.TryGetValue(groupId, out group))
			{
				group = new Dictionary<string, Resource>();
				_groups.Add(groupId, group);
			}
			return group;
		}
	}
}
