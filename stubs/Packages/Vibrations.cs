// Stand-in for the MoreMountains Nice Vibrations haptics package (MoreMountains.NiceVibrations): makes no vibration; records each request in MMVibrationManager.Log.
using System.Collections.Generic;

namespace MoreMountains.NiceVibrations
{
	public enum HapticTypes { Selection, Success, Warning, Failure, LightImpact, MediumImpact, HeavyImpact, RigidImpact, SoftImpact, None }

	public static class MMVibrationManager
	{
		/// <summary>The haptics asked for, in order.</summary>
		public static readonly List<HapticTypes> Log = new List<HapticTypes>();

		public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false, bool alsoRumble = false, int controllerID = -1)
		{
			Log.Add(type);
		}
	}
}
