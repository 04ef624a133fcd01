/*
 * Declares two serializable wrappers binding generic helper bases to UIAtlas and Texture2D.
 */
using System;

using UnityEngine;

using UnityLibrary;
using UnityLibrary.Network;
using UnityLibrary.Debuging;
using UnityLibrary.AssetBundles;
using UnityLibrary.Serialization;
using UnityLibrary.Helpers.NGUI;

namespace BelnoRix
{
	[Serializable]
	public class ResourcedAtlas : UnityLibrary.Helpers.InstanceObjectBase<UIAtlas>
	{
	}

	[Serializable]
	public class ResourcedTexture : UnityLibrary.Helpers.AssetBundleResourcedObjectBase<Texture2D>
	{
		/// <summary>
		/// Supplies the base class with the bundle key 'resources_3d'.
		/// </summary>
		protected override string AssetBundleKey => "resources_3d";
	}
}
