/*
 * Downloads a queue of mod asset bundles one at a time, each first fetching a version number from
 * a ".version" file beside the bundle and then the bundle itself through Unity's cache using that
 * version. LoadCustomBundles runs as a coroutine and starts the two loader coroutines on the
 * ApplicationController singleton. Those loaders report back through curVersionLoaded,
 * CurBundleProgress and each entry's ModLoadError. Callers can poll IsDone, CurLoadingBundle and
 * CurBundleProgress while it runs, and UnloadCustomBundles releases every bundle that loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CustomBundleLibrary
{
	public string CurLoadingBundle = "";
	public float CurBundleProgress = 1f;
	private bool curVersionLoaded;
	private Queue<ModBundleData> bundlesToLoad;
	private Dictionary<string, ModBundleData> customBundles;

	public int BundlesToLoad => bundlesToLoad.Count;

	/// <summary>
	/// This is true before any load starts if the queue is empty, because progress starts at 1.
	/// </summary>
	public bool IsDone => BundlesToLoad == 0 && CurBundleProgress == 1f;

	public Dictionary<string, ModBundleData> Bundles => customBundles;

	public CustomBundleLibrary(IEnumerable<ModBundleData> _modBundleData)
	{
		bundlesToLoad = new Queue<ModBundleData>(_modBundleData);
		// ToDictionary throws if two entries share a ModBundleName.
		customBundles = _modBundleData.ToDictionary((ModBundleData item) => item.ModBundleName, (ModBundleData item) => item);
	}

	public void AddBundleToLoad(ModBundleData data)
	{
		bundlesToLoad.Enqueue(data);
		// A repeated name overwrites the dictionary entry, but the queue keeps both items.
		customBundles[data.ModBundleName] = data;
	}

	public IEnumerator LoadCustomBundles()
	{
		while (bundlesToLoad.Count > 0)
		{
			ModBundleData bundleData = bundlesToLoad.Dequeue();
			CurBundleProgress = 0f;
			CurLoadingBundle = bundleData.ModBundleName;
			curVersionLoaded = false;
			// Each phase allows 30 attempts, each followed by a half-second pause.
			int retries = 30;
			while (!curVersionLoaded && retries > 0)
			{
				GameObjectSingleton<ApplicationController>.Instance.StartCoroutine(LoadVersion(bundleData));
				// This wait ends on either outcome, loaded or error.
				while (!curVersionLoaded && customBundles[bundleData.ModBundleName].ModLoadError == null)
				{
					yield return new WaitForSeconds(0.1f);
				}
				if (customBundles[bundleData.ModBundleName].ModLoadError != null)
				{
					Debug.Log("[LoadCustomBundles] Version file error: " + customBundles[bundleData.ModBundleName].ModLoadError);
					retries--;
					// After the 30th failure the error is left set so callers can read it.
					if (retries > 0)
					{
						customBundles[bundleData.ModBundleName].ModLoadError = null;
					}
				}
				yield return new WaitForSeconds(0.5f);
			}
			if (curVersionLoaded)
			{
				retries = 30;
				while (CurBundleProgress != 1f && retries > 0)
				{
					GameObjectSingleton<ApplicationController>.Instance.StartCoroutine(LoadBundleRemote(bundleData));
					while (CurBundleProgress != 1f)
					{
						yield return new WaitForSeconds(0.1f);
					}
					if (customBundles[bundleData.ModBundleName].ModLoadError != null)
					{
						Debug.Log("[LoadCustomBundles] Bundle file error: " + customBundles[bundleData.ModBundleName].ModLoadError);
						retries--;
						// Resetting progress to 0 makes the outer loop try again, and on the last
						// failure progress stays at 1, which ends the loop.
						if (retries > 0)
						{
							CurBundleProgress = 0f;
							customBundles[bundleData.ModBundleName].ModLoadError = null;
						}
					}
					yield return new WaitForSeconds(0.5f);
				}
			}
			else
			{
				// Progress is forced to 1 so IsDone can still become true when the version file
				// never loaded.
				CurBundleProgress = 1f;
			}
		}
	}

	public void UnloadCustomBundles()
	{
		foreach (ModBundleData value in customBundles.Values)
		{
			if (value.LoadedBundle != null)
			{
				value.LoadedBundle.Unload(unloadAllLoadedObjects: true);
			}
		}
	}

	private IEnumerator LoadVersion(ModBundleData _bundleData)
	{
		// The random query value makes each request URL differ.
		string text = _bundleData.ModBundleLocation + ".version?L=" + Random.value;
		using (WWW www = new WWW(text))
		{
			while (!www.isDone)
			{
				yield return new WaitForSeconds(0.1f);
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				customBundles[_bundleData.ModBundleName].ModLoadError = "[VersionFile] " + www.error;
			}
			else
			{
				// Unparsable text leaves Version at 0, yet still counts as loaded.
				int.TryParse(www.text, out _bundleData.Version);
				curVersionLoaded = true;
			}
		}
		yield return null;
	}

	private IEnumerator LoadBundleRemote(ModBundleData _bundleData)
	{
		Debug.Log("[CustomBundleLibrary:LoadBundleRemote] Loading bundle " + _bundleData.ModBundleName + " v" + _bundleData.Version);
		using (WWW www = WWW.LoadFromCacheOrDownload(_bundleData.ModBundleLocation.Trim() + $"?L={Random.value}", _bundleData.Version))
		{
			while (!www.isDone)
			{
				CurBundleProgress = www.progress;
				yield return new WaitForSeconds(0.1f);
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				customBundles[_bundleData.ModBundleName].ModLoadError = "[BundleFile] " + www.error;
			}
			else
			{
				customBundles[_bundleData.ModBundleName].LoadedBundle = www.assetBundle;
			}
			// Progress is set to 1 on success and on error, and the wait loop in LoadCustomBundles
			// depends on this.
			CurBundleProgress = 1f;
		}
		yield return null;
	}
}
