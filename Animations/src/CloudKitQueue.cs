/*
 * Runs cloud-storage operations through CloudKitBridge one at a time. Static Add* methods put work
 * items into ten typed queues, and Update, on an object kept across scene loads, starts the next
 * item only when nothing is in flight. Each started item stays in its current* field until the
 * matching *Processed method is called; that method logs the elapsed time, invokes the caller's
 * callback and clears the field so another item can start. BeginCommitData requests a one-frame
 * pause taken once the running item ends, and WaitForEmptyQueue registers one callback fired when
 * everything has drained.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CloudKitQueue : MonoBehaviour
{
	/// <summary>
	/// A pending binary save: the bytes to store under key and an optional callback told whether
	/// the write succeeded.
	/// </summary>
	public class CloudQueueBinaryWriteItem
	{
		public string key;
		public byte [] data;
		public Action <bool> callback;
		
		public CloudQueueBinaryWriteItem (string k, byte [] d, Action <bool> c)
		{
			key = k;
			data = d;
			callback = c;
		}
	}

	/// <summary>
	/// The JSON form of a write item; the payload is a string instead of bytes.
	/// </summary>
	public class CloudQueueJsonWriteItem
	{
		public string key;
		public string data;
		public Action <bool> callback;
		
		public CloudQueueJsonWriteItem (string k, string d, Action <bool> c)
		{
			key = k;
			data = d;
			callback = c;
		}
	}

	/// <summary>
	/// Used for binary read, copy-to and copy-from items alike; the callback receives the cloud
	/// bytes first and the local bytes second.
	/// </summary>
	public class CloudQueueBinaryReadItem
	{
		public string key;
		public Action <byte [], byte []> callback;
		
		public CloudQueueBinaryReadItem (string k, Action <byte [], byte []> c)
		{
			key = k;
			callback = c;
		}
	}
	
	/// <summary>
	/// Used for JSON read, copy-to and copy-from items; the callback receives the cloud string
	/// first and the local string second.
	/// </summary>
	public class CloudQueueJsonReadItem
	{
		public string key;
		public Action <string, string> callback;
		
		public CloudQueueJsonReadItem (string k, Action <string, string> c)
		{
			key = k;
			callback = c;
		}
	}

	/// <summary>
	/// A pending delete; the callback gets the success flag.
	/// </summary>
	public class CloudQueueDeleteItem
	{
		public string key;
		public Action <bool> callback;
		
		public CloudQueueDeleteItem (string k, Action <bool> c)
		{
			key = k;
			callback = c;
		}
	}

	/// <summary>
	/// Constructor order is source key, then destination key.
	/// </summary>
	public class CloudQueueBinaryDuplicateItem
	{
		public string sourceKey;
		public string destinationKey;
		public Action <byte [], byte []> callback;
		
		public CloudQueueBinaryDuplicateItem (string k1, string k2, Action <byte [], byte []> c)
		{
			sourceKey = k1;
			destinationKey = k2;
			callback = c;
		}
	}
	
	/// <summary>
	/// The queues are static so Add* methods can be called without an instance, but they are
	/// created only in Start; enqueueing before Start has run throws NullReferenceException.
	/// </summary>
	private static Queue <CloudQueueBinaryWriteItem> binaryWriteQueue;
	private static Queue <CloudQueueBinaryReadItem> binaryReadQueue;
	private static Queue <CloudQueueBinaryReadItem> binaryCopyToQueue;
	private static Queue <CloudQueueBinaryReadItem> binaryCopyFromQueue;

	private static Queue <CloudQueueJsonWriteItem> jsonWriteQueue;
	private static Queue <CloudQueueJsonReadItem> jsonReadQueue;
	private static Queue <CloudQueueJsonReadItem> jsonCopyToQueue;
	private static Queue <CloudQueueJsonReadItem> jsonCopyFromQueue;

	private static Queue <CloudQueueBinaryDuplicateItem> binaryDuplicateQueue;

	private static Queue <CloudQueueDeleteItem> deleteQueue;
	
	/// <summary>
	/// A non-null current item marks that kind of operation as in flight; only its *Processed
	/// method clears it.
	/// </summary>
	private static CloudQueueBinaryWriteItem currentBinaryWriteItem;
	private static CloudQueueBinaryReadItem currentBinaryReadItem;
	private static CloudQueueBinaryReadItem currentBinaryCopyToItem;
	private static CloudQueueBinaryReadItem currentBinaryCopyFromItem;

	private static CloudQueueJsonWriteItem currentJsonWriteItem;
	private static CloudQueueJsonReadItem currentJsonReadItem;
	private static CloudQueueJsonReadItem currentJsonCopyToItem;
	private static CloudQueueJsonReadItem currentJsonCopyFromItem;

	private static CloudQueueBinaryDuplicateItem currentBinaryDuplicateItem;

	private static CloudQueueDeleteItem currentDeleteItem;
	
	/// <summary>
	/// pendingCommitData is the request set by BeginCommitData; committingData is true from when
	/// Update starts the commit until the coroutine resumes a frame later.
	/// </summary>
	private static bool pendingCommitData;
	private static bool committingData;

	/// <summary>
	/// One shared start time is enough because only one item runs at a time.
	/// </summary>
	private static long queueStartTime;

	/// <summary>
	/// Only one waiter is held; a later WaitForEmptyQueue call replaces an earlier one that has not
	/// fired.
	/// </summary>
	private static System.Action emptyQueueCallback;

	private void Start ()
	{
		// Start runs per instance, and each run re-creates the static queues, discarding any items
		// still queued.
		DontDestroyOnLoad (this.gameObject);
		// 10 is only the initial capacity; each queue grows as needed.
		binaryWriteQueue = new Queue <CloudQueueBinaryWriteItem> (10);
		binaryReadQueue = new Queue <CloudQueueBinaryReadItem> (10);
		binaryCopyToQueue = new Queue <CloudQueueBinaryReadItem> (10);
		binaryCopyFromQueue = new Queue <CloudQueueBinaryReadItem> (10);

		jsonWriteQueue = new Queue <CloudQueueJsonWriteItem> (10);
		jsonReadQueue = new Queue <CloudQueueJsonReadItem> (10);
		jsonCopyToQueue = new Queue <CloudQueueJsonReadItem> (10);
		jsonCopyFromQueue = new Queue <CloudQueueJsonReadItem> (10);

		binaryDuplicateQueue = new Queue <CloudQueueBinaryDuplicateItem> (10);

		deleteQueue = new Queue <CloudQueueDeleteItem> (10);
	}

	public static bool isBusy {
		// Unlike isProcessing, also reports busy while a commit has been requested but not yet
		// started.
		get { return (pendingCommitData || committingData || isProcessing ()); }
	}

	/// <summary>
	/// True while any current item is set or a commit is running; items still waiting in a queue do
	/// not count.
	/// </summary>
	private static bool isProcessing () {
		if (currentBinaryWriteItem != null)
			return true;

		if (currentBinaryReadItem != null)
			return true;

		if (committingData)
			return true;

		if (currentBinaryCopyToItem != null)
			return true;

		if (currentJsonWriteItem != null)
			return true;

		if (currentJsonReadItem != null)
			return true;

		if (currentJsonCopyToItem != null)
			return true;

		if (currentDeleteItem != null)
			return true;

		if (currentBinaryCopyFromItem != null)
			return true;

		if (currentJsonCopyFromItem != null)
			return true;

		if (currentBinaryDuplicateItem != null)
			return true;

		return false;
	}

	/// <summary>
	/// Runs at most one operation across all queues at a time: a new item is dequeued only when no
	/// current item is set and no commit is in flight. The platform's CloudKitBridge gets each item
	/// with the *Processed call that ends it.
	/// </summary>
	private void Update ()
	{
		// A requested commit waits until the in-flight item finishes, then runs ahead of any
		// queued item: committingData makes isProcessing true, so the dequeue step below starts
		// nothing this frame.
		if (pendingCommitData && !isProcessing ()) {
			committingData = true;
			StartCoroutine (CommitDataCoroutine ());
			pendingCommitData = false;
		}

		// The else-if chain fixes priority: JSON writes, binary writes, duplicates, binary then
		// JSON copy-from, binary then JSON copy-to, binary then JSON reads, and deletes last. Only
		// the first non-empty queue is examined, so a lower queue waits until every higher one is
		// empty, and if anything is in flight that frame starts nothing.
		if (jsonWriteQueue.Count > 0) {
			if (!isProcessing ()) {
				currentJsonWriteItem = jsonWriteQueue.Dequeue ();
				// Stamped just before the bridge call, so the completion log measures only the
				// bridge's time.
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("jsonWriteQueue Save " + currentJsonWriteItem.key);
				// If WriteJsonQueueItemProcessed is never called, currentJsonWriteItem stays set,
				// isProcessing stays true and no later item from any queue starts.
				CloudKitBridge.Write (currentJsonWriteItem.key, currentJsonWriteItem.data, WriteJsonQueueItemProcessed);
			}
		} else if (binaryWriteQueue.Count > 0) {
			if (!isProcessing ()) {
				currentBinaryWriteItem = binaryWriteQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("binaryWriteQueue Save " + currentBinaryWriteItem.key);
				CloudKitBridge.Write (currentBinaryWriteItem.key, currentBinaryWriteItem.data, WriteBinaryQueueItemProcessed);
			}
		} else if (binaryDuplicateQueue.Count > 0) {
			if (!isProcessing ()) {
				currentBinaryDuplicateItem = binaryDuplicateQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("binaryDuplicateQueue Duplicate " + currentBinaryDuplicateItem.sourceKey + " to " + currentBinaryDuplicateItem.destinationKey);
				// The item's two keys go to the bridge in source, destination order.
				CloudKitBridge.Duplicate (currentBinaryDuplicateItem.sourceKey, currentBinaryDuplicateItem.destinationKey, DuplicateBinaryQueueItemProcessed);
			}
		} else if (binaryCopyFromQueue.Count > 0) {
			if (!isProcessing ()) {
				currentBinaryCopyFromItem = binaryCopyFromQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("binaryCopyFromQueue Save " + currentBinaryCopyFromItem.key);
				// Copy items carry no payload; only the key goes to the bridge.
				CloudKitBridge.CopyFrom (currentBinaryCopyFromItem.key, CopyFromBinaryQueueItemProcessed);
			}
		} else if (jsonCopyFromQueue.Count > 0) {
			if (!isProcessing ()) {
				currentJsonCopyFromItem = jsonCopyFromQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("jsonCopFromQueue Save " + currentJsonCopyFromItem.key);
				CloudKitBridge.CopyFrom (currentJsonCopyFromItem.key, CopyFromJsonQueueItemProcessed);
			}
		} else if (binaryCopyToQueue.Count > 0) {
			if (!isProcessing ()) {
				currentBinaryCopyToItem = binaryCopyToQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("binaryCopyToQueue Save " + currentBinaryCopyToItem.key);
				CloudKitBridge.CopyTo (currentBinaryCopyToItem.key, CopyToBinaryQueueItemProcessed);
			}
		} else if (jsonCopyToQueue.Count > 0) {
			if (!isProcessing ()) {
				currentJsonCopyToItem = jsonCopyToQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("jsonCopyToQueue Save " + currentJsonCopyToItem.key);
				CloudKitBridge.CopyTo (currentJsonCopyToItem.key, CopyToJsonQueueItemProcessed);
			}
		} else if (binaryReadQueue.Count > 0) {
			if (!isProcessing ()) {
				currentBinaryReadItem = binaryReadQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("binaryReadQueue Load " + currentBinaryReadItem.key);
				CloudKitBridge.Read (currentBinaryReadItem.key, ReadBinaryQueueItemProcessed);
			}
		} else if (jsonReadQueue.Count > 0) {
			if (!isProcessing ()) {
				currentJsonReadItem = jsonReadQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("jsonReadQueue Load " + currentJsonReadItem.key);
				CloudKitBridge.Read (currentJsonReadItem.key, ReadJsonQueueItemProcessed);
			}
		} else if (deleteQueue.Count > 0) {
			if (!isProcessing ()) {
				currentDeleteItem = deleteQueue.Dequeue ();
				queueStartTime = DateTime.UtcNow.Ticks;
				AppleDebug.instance.LogCloudData ("deleteQueue Delete " + currentDeleteItem.key);
				CloudKitBridge.Delete (currentDeleteItem.key, DeleteQueueItemProcessed);
			}
		}

		// Fires once, only when nothing is in flight and all ten queues are empty, and is then
		// cleared. It is checked after the dequeue step, so an item started this frame delays it
		// to a later frame.
		if (emptyQueueCallback != null) {
			if (!isProcessing () && binaryWriteQueue.Count == 0 && binaryReadQueue.Count == 0
				&& binaryCopyToQueue.Count == 0 &&
				binaryCopyFromQueue.Count == 0 &&
				jsonWriteQueue.Count == 0 && jsonReadQueue.Count == 0 && jsonCopyToQueue.Count == 0 &&
				jsonCopyFromQueue.Count == 0 && binaryDuplicateQueue.Count == 0 && deleteQueue.Count == 0) {
				emptyQueueCallback ();
				emptyQueueCallback = null;
			}
		}
	}

	public static void WriteBinaryQueueItemProcessed (bool success)
	{
		// Ticks are 100-nanosecond units and TicksPerSecond is 10,000,000, so a gap of 25,000,000
		// ticks logs 2.5 sec.
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		// This runs outside the try, so it needs currentBinaryWriteItem set and
		// AppleDebug.instance present.
		AppleDebug.instance.LogCloudData ("binaryWriteQueue SaveCallback " + currentBinaryWriteItem.key + " ("+sec+" sec)");
		// A throwing caller callback is caught and logged so the current item is still cleared
		// below; without that, isProcessing would stay true and every queue would stop.
		try
		{
			if (currentBinaryWriteItem.callback != null)
				currentBinaryWriteItem.callback (success);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred WriteBinaryQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		// Clearing the item lets the next Update start another item.
		currentBinaryWriteItem = null;
	}

	public static void ReadBinaryQueueItemProcessed (byte [] cloudData, byte [] localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		// The same pattern as the write completion: time, log, guarded callback, then clear.
		AppleDebug.instance.LogCloudData ("binaryReadQueue LoadCallback " + currentBinaryReadItem.key + " ("+sec+" sec)");
		try
		{
			// Both versions are passed on unchanged; choosing between cloud and local data is left
			// to the callback.
			if (currentBinaryReadItem.callback != null)
				currentBinaryReadItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred ReadBinaryQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentBinaryReadItem = null;
	}

	/// <summary>
	/// Completion for a duplicate item; the log line reports the destination key, destinationKey.
	/// </summary>
	public static void DuplicateBinaryQueueItemProcessed (byte [] cloudData, byte [] localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		AppleDebug.instance.LogCloudData ("duplicateBinaryueue LoadCallback " + currentBinaryDuplicateItem.destinationKey + " ("+sec+" sec)");
		try
		{
			if (currentBinaryDuplicateItem.callback != null)
				currentBinaryDuplicateItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred DuplicateBinaryQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentBinaryDuplicateItem = null;
	}

	public static void CopyToBinaryQueueItemProcessed (byte [] cloudData, byte [] localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		// Copy-to and copy-from completions share the read item type and its two-array callback.
		AppleDebug.instance.LogCloudData ("binaryCopyToQueue SaveCallback " + currentBinaryCopyToItem.key + " (" + sec + " sec)");
		try
		{
			if (currentBinaryCopyToItem.callback != null)
				currentBinaryCopyToItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred CopyToBinaryQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentBinaryCopyToItem = null;
	}

	public static void CopyFromBinaryQueueItemProcessed (byte [] cloudData, byte [] localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		AppleDebug.instance.LogCloudData ("binaryCopyFromQueue SaveCallback " + currentBinaryCopyFromItem.key + " (" + sec + " sec)");
		try
		{
			if (currentBinaryCopyFromItem.callback != null)
				currentBinaryCopyFromItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred CopyFromBinaryQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentBinaryCopyFromItem = null;
	}

	public static void WriteJsonQueueItemProcessed (bool success)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		// Unlike the binary write completion, this log line includes the success flag.
		AppleDebug.instance.LogCloudData ("jsonWriteQueue SaveCallback " + currentJsonWriteItem.key + " " + success + " (" + sec + " sec)");
		try
		{
			if (currentJsonWriteItem.callback != null)
				currentJsonWriteItem.callback (success);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred WriteJsonQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentJsonWriteItem = null;
	}

	public static void ReadJsonQueueItemProcessed (string cloudData, string localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		// The JSON read completion delivers the cloud and local strings in that order.
		AppleDebug.instance.LogCloudData ("jsonReadQueue LoadCallback " + currentJsonReadItem.key + " (" + sec + " sec)");
		try
		{
			if (currentJsonReadItem.callback != null)
				currentJsonReadItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred ReadJsonQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentJsonReadItem = null;
	}

	public static void CopyToJsonQueueItemProcessed (string cloudData, string localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		AppleDebug.instance.LogCloudData ("jsonCopyToQueue SaveCallback " + currentJsonCopyToItem.key + " (" + sec + " sec)");
		try
		{
			if (currentJsonCopyToItem.callback != null)
				currentJsonCopyToItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred CopyToJsonQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentJsonCopyToItem = null;
	}

	public static void CopyFromJsonQueueItemProcessed (string cloudData, string localData)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		AppleDebug.instance.LogCloudData ("jsonCopyFromQueue SaveCallback " + currentJsonCopyFromItem.key + " (" + sec + " sec)");
		try
		{
			if (currentJsonCopyFromItem.callback != null)
				currentJsonCopyFromItem.callback (cloudData, localData);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred CopyFromJsonQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		currentJsonCopyFromItem = null;
	}

	public static void DeleteQueueItemProcessed (bool success)
	{
		float sec = (DateTime.UtcNow.Ticks - queueStartTime) / (float) TimeSpan.TicksPerSecond;
		// Deletes complete through the same flag-only callback shape as writes.
		AppleDebug.instance.LogCloudData ("deleteQueue Callback " + currentDeleteItem.key + " (" + sec + " sec)");
		try
		{
			if (currentDeleteItem.callback != null)
				currentDeleteItem.callback (success);
		}
		catch (Exception e) {
			Debug.LogErrorFormat ("CloudKitQueue: Exception occurred DeleteQueueItemProcessed calling callback.\n   Error: {0}", e);
		}
		
		currentDeleteItem = null;
	}

	/// <summary>
	/// Add* methods only enqueue; the work starts on a later Update once this queue is the highest
	/// non-empty one and nothing is in flight. Keys are not checked for duplicates, so the same key
	/// queued twice runs twice.
	/// </summary>
	public static void AddToBinaryWriteQueue (string key, byte [] data, Action <bool> callback)
	{
		binaryWriteQueue.Enqueue (new CloudQueueBinaryWriteItem (key, data, callback));
	}

	public static void AddToBinaryReadQueue (string key, Action <byte [], byte []> callback)
	{
		binaryReadQueue.Enqueue (new CloudQueueBinaryReadItem (key, callback));
	}

	/// <summary>
	/// Copy-to and copy-from reuse the read item type: a key plus a two-array callback.
	/// </summary>
	public static void AddToBinaryCopyToQueue (string key, Action <byte [], byte []> callback)
	{
		binaryCopyToQueue.Enqueue (new CloudQueueBinaryReadItem (key, callback));
	}

	public static void AddToBinaryCopyFromQueue (string key, Action <byte [], byte []> callback)
	{
		binaryCopyFromQueue.Enqueue (new CloudQueueBinaryReadItem (key, callback));
	}

	public static void AddToJsonWriteQueue (string key, string data, Action <bool> callback)
	{
		jsonWriteQueue.Enqueue (new CloudQueueJsonWriteItem (key, data, callback));
	}

	public static void AddToJsonReadQueue (string key, Action <string, string> callback)
	{
		jsonReadQueue.Enqueue (new CloudQueueJsonReadItem (key, callback));
	}

	public static void AddToJsonCopyToQueue (string key, Action <string, string> callback)
	{
		jsonCopyToQueue.Enqueue (new CloudQueueJsonReadItem (key, callback));
	}

	public static void AddToJsonCopyFromQueue (string key, Action <string, string> callback)
	{
		jsonCopyFromQueue.Enqueue (new CloudQueueJsonReadItem (key, callback));
	}

	/// <summary>
	/// key1 is the source and key2 the destination.
	/// </summary>
	public static void AddToBinaryDuplicateQueue (string key1, string key2, Action <byte [], byte []> callback)
	{
		binaryDuplicateQueue.Enqueue (new CloudQueueBinaryDuplicateItem (key1, key2, callback));
	}

	/// <summary>
	/// Deletes have the lowest priority, so a delete queued before a write to the same key can
	/// still run after that write, unless it had already started.
	/// </summary>
	public static void AddToDeleteQueue (string key, Action <bool> callback)
	{
		deleteQueue.Enqueue (new CloudQueueDeleteItem (key, callback));
	}

	/// <summary>
	/// Only sets a flag; calling again before Update takes it has no further effect.
	/// </summary>
	public static void BeginCommitData ()
	{
		pendingCommitData = true;
	}
	
	/// <summary>
	/// committingData is cleared one frame after Update starts this coroutine, so the commit holds
	/// every queue for exactly that frame.
	/// </summary>
	private static IEnumerator CommitDataCoroutine ()
	{
		yield return null;	//force wait for one frame
		committingData = false;
	}

	/// <summary>
	/// The callback runs from Update once everything has drained; if all queues are already empty
	/// and idle, it runs on the next Update.
	/// </summary>
	public static void WaitForEmptyQueue (System.Action callback)
	{
		emptyQueueCallback = callback;
	}
}
