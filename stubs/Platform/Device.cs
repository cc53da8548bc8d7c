// Stand-in for the platform helpers AppleDeviceModel (model id -> marketing name, a small table) and OpenInFileBrowser (records the folders it is asked to open).
using System.Collections.Generic;

public static class AppleDeviceModel
{
	static readonly Dictionary<string, string> names = new Dictionary<string, string>
	{
		{ "iPhone10,3", "iPhone X" }, { "iPhone10,6", "iPhone X" }, { "iPhone11,2", "iPhone XS" }, { "iPhone11,8", "iPhone XR" },
		{ "iPhone12,1", "iPhone 11" }, { "iPhone12,3", "iPhone 11 Pro" }, { "iPhone13,2", "iPhone 12" }, { "iPhone14,5", "iPhone 13" },
		{ "iPhone14,7", "iPhone 14" }, { "iPhone15,4", "iPhone 15" }, { "iPad8,1", "iPad Pro 11-inch" }, { "iPad11,6", "iPad (8th generation)" },
		{ "iPad13,1", "iPad Air (4th generation)" }, { "iPad13,18", "iPad (10th generation)" }, { "AppleTV6,2", "Apple TV 4K" },
		{ "AppleTV11,1", "Apple TV 4K (2nd generation)" }, { "MacBookPro18,1", "MacBook Pro (16-inch, 2021)" },
	};

	/// <summary>The device's name for a model id such as "iPhone12,1"; an unknown id is returned as it is.</summary>
	public static string GetModelNameFromModelId(string modelId)
	{
		if (modelId != null && names.TryGetValue(modelId, out string name)) return name;
		return modelId;
	}
}

public static class OpenInFileBrowser
{
	/// <summary>Every path asked for, in order (nothing is opened).</summary>
	public static readonly List<string> Opened = new List<string>();

	public static void Open(string path) { Opened.Add(path); }
}
