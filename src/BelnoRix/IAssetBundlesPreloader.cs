// The game's own asset bundle preloader interface (missing from the sources);
// AssetBundlesPreloader implements it.
using System;
using System.Collections.Generic;

namespace BelnoRix
{
	public interface IAssetBundlesPreloader
	{
		event Action PreloadedRaceListChanged;
		bool IsPreloadingEnabled { get; }
		bool IsRaceShown(IRaceInfo raceInfo);
		bool AreRaceAssetBundlesPreloaded(IRaceInfo raceInfo);
		bool ContainsRaceAssetBundlesInPreloading(IRaceInfo raceInfo);
		bool ContainsRaceInPreloading(long id);
		void UpdateRaces(IEnumerable<IRaceInfo> requiredRaces, IEnumerable<IRaceInfo> betRaces);
	}
}
