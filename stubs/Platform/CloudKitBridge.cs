// Stand-in for the platform's CloudKit bridge behind the game's CloudKitQueue: the queue hands it each item it makes current with the call that answers it; in its next Update the bridge does the item on a local "cloud" folder and makes that call.
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Put beside the game's CloudKitQueue. The data of a key lives in two folders under
/// persistentDataPath/cloudkit/: local/KEY (the device's copy) and cloud/KEY (the cloud's copy).
/// Reads and copies answer with the cloud's and the device's data, in that order.
/// </summary>
public class CloudKitBridge : MonoBehaviour
{
	static Action pending;

	void Update()
	{
		Action item = pending;
		pending = null;
		item?.Invoke();
	}

	public static void Write(string key, string data, Action<bool> done) { Write(key, Bytes(data), done); }

	public static void Write(string key, byte[] data, Action<bool> done) { pending = () => { Put("local", key, data); Put("cloud", key, data); done(true); }; }

	public static void Read(string key, Action<string, string> done) { pending = () => done(Text(Get("cloud", key)), Text(Get("local", key))); }

	public static void Read(string key, Action<byte[], byte[]> done) { pending = () => done(Get("cloud", key), Get("local", key)); }

	public static void CopyTo(string key, Action<string, string> done) { pending = () => { Put("cloud", key, Get("local", key)); done(Text(Get("cloud", key)), Text(Get("local", key))); }; }

	public static void CopyTo(string key, Action<byte[], byte[]> done) { pending = () => { Put("cloud", key, Get("local", key)); done(Get("cloud", key), Get("local", key)); }; }

	public static void CopyFrom(string key, Action<string, string> done) { pending = () => { Put("local", key, Get("cloud", key)); done(Text(Get("cloud", key)), Text(Get("local", key))); }; }

	public static void CopyFrom(string key, Action<byte[], byte[]> done) { pending = () => { Put("local", key, Get("cloud", key)); done(Get("cloud", key), Get("local", key)); }; }

	public static void Duplicate(string key1, string key2, Action<byte[], byte[]> done)
	{
		pending = () => { Put("cloud", key2, Get("cloud", key1)); Put("local", key2, Get("local", key1)); done(Get("cloud", key2), Get("local", key2)); };
	}

	/// <summary>Answers whether the cloud held the key.</summary>
	public static void Delete(string key, Action<bool> done)
	{
		pending = () =>
		{
			bool existed = Get("cloud", key) != null;
			Put("cloud", key, null);
			Put("local", key, null);
			done(existed);
		};
	}

	static string PathOf(string side, string key) { return Path.Combine(Application.persistentDataPath, "cloudkit", side, key); }

	static byte[] Get(string side, string key) { return File.Exists(PathOf(side, key)) ? File.ReadAllBytes(PathOf(side, key)) : null; }

	static void Put(string side, string key, byte[] data)
	{
		string path = PathOf(side, key);
		if (data == null) { if (File.Exists(path)) File.Delete(path); return; }
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, data);
	}

	static byte[] Bytes(string text) { return text == null ? null : System.Text.Encoding.UTF8.GetBytes(text); }

	static string Text(byte[] b) { return b == null ? null : System.Text.Encoding.UTF8.GetString(b); }
}
