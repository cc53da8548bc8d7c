// Stand-in for the platform's CloudKit bridge behind the game's CloudKitQueue: each frame it takes the item the queue has made current, does it on a local "cloud" folder (<persistentDataPath>/cloudkit/) and answers through the queue's *Processed calls.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>Put beside the game's CloudKitQueue. Local data is the file at persistentDataPath/key, cloud data the file at folder/key.</summary>
public class CloudKitBridge : MonoBehaviour
{
	public string folder;

	Type queue;

	void Update()
	{
		queue ??= AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("CloudKitQueue")).FirstOrDefault(t => t != null);
		if (queue == null) return;
		string cloud = string.IsNullOrEmpty(folder) ? Path.Combine(Application.persistentDataPath, "cloudkit") : folder;

		object item;
		if ((item = Current("currentJsonWriteItem")) != null)
		{
			Write(Path.Combine(cloud, Key(item)), System.Text.Encoding.UTF8.GetBytes((string)Field(item, "data")));
			Answer("WriteJsonQueueItemProcessed", true);
		}
		else if ((item = Current("currentBinaryWriteItem")) != null)
		{
			Write(Path.Combine(cloud, Key(item)), (byte[])Field(item, "data"));
			Answer("WriteBinaryQueueItemProcessed", true);
		}
		else if ((item = Current("currentBinaryDuplicateItem")) != null)
		{
			string to = Path.Combine(cloud, (string)Field(item, "key2"));
			Write(to, Read(Path.Combine(cloud, (string)Field(item, "key1"))));
			Answer("DuplicateBinaryQueueItemProcessed", Read(to), Read(Local((string)Field(item, "key2"))));
		}
		else if ((item = Current("currentBinaryCopyFromItem")) != null || (item = Current("currentJsonCopyFromItem")) != null)
		{
			bool json = Current("currentBinaryCopyFromItem") == null;
			Write(Local(Key(item)), Read(Path.Combine(cloud, Key(item))));
			Reply(json, json ? "CopyFromJsonQueueItemProcessed" : "CopyFromBinaryQueueItemProcessed", cloud, Key(item));
		}
		else if ((item = Current("currentBinaryCopyToItem")) != null || (item = Current("currentJsonCopyToItem")) != null)
		{
			bool json = Current("currentBinaryCopyToItem") == null;
			Write(Path.Combine(cloud, Key(item)), Read(Local(Key(item))));
			Reply(json, json ? "CopyToJsonQueueItemProcessed" : "CopyToBinaryQueueItemProcessed", cloud, Key(item));
		}
		else if ((item = Current("currentBinaryReadItem")) != null)
			Reply(false, "ReadBinaryQueueItemProcessed", cloud, Key(item));
		else if ((item = Current("currentJsonReadItem")) != null)
			Reply(true, "ReadJsonQueueItemProcessed", cloud, Key(item));
		else if ((item = Current("currentDeleteItem")) != null)
		{
			string path = Path.Combine(cloud, Key(item));
			bool existed = File.Exists(path);
			if (existed) File.Delete(path);
			Answer("DeleteQueueItemProcessed", existed);
		}
	}

	object Current(string name) { return queue.GetField(name, BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null); }

	static object Field(object item, string name) { return item.GetType().GetField(name).GetValue(item); }

	static string Key(object item) { return (string)Field(item, "key"); }

	static string Local(string key) { return Path.Combine(Application.persistentDataPath, key); }

	static byte[] Read(string path) { return File.Exists(path) ? File.ReadAllBytes(path) : null; }

	static void Write(string path, byte[] data)
	{
		if (data == null) { if (File.Exists(path)) File.Delete(path); return; }
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, data);
	}

	void Reply(bool json, string method, string cloud, string key)
	{
		byte[] c = Read(Path.Combine(cloud, key)), l = Read(Local(key));
		if (json) Answer(method, Text(c), Text(l));
		else Answer(method, c, l);
	}

	static string Text(byte[] b) { return b == null ? null : System.Text.Encoding.UTF8.GetString(b); }

	void Answer(string method, params object[] args)
	{
		queue.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
	}
}
