/*
 * Holds one mod asset bundle's name, location, type, version, loaded AssetBundle and load error
 * text, and builds a new record from the server's message of the same name.
 */
using System;
using ShardsMessages.RegionToClient;
using UnityEngine;

public class ModBundleData
{
	public enum BundleType
	{
        None,
        Scene,
        ClientObjects
	}

	public string ModBundleName;
	public string ModBundleLocation;

	public BundleType ModBundleType;
	public int Version;
	public AssetBundle LoadedBundle;

	public string ModLoadError;

	/// <summary>
	/// Copies only name, location and type, so Version starts at 0 and LoadedBundle and
	/// ModLoadError start null.
	/// </summary>
	internal static ModBundleData CreateFromServerData(ShardsMessages.RegionToClient.ModBundleData _serverData)
	{
		return new ModBundleData()
		{
			ModBundleLocation = _serverData.ModBundleLocation,
			ModBundleName = _serverData.ModBundleName,
			ModBundleType = _serverData.ModBundleType
		};
	}
}
