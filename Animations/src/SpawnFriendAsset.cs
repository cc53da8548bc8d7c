/*
 * Spawns one friend model under a landmark, chosen by the landmark group's friend index. It hands
 * the model's Animator to the huggable component, adding one when the model has none. Its
 * renderers are registered on the landmark and removed again before each respawn or clear.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnFriendAsset : MonoBehaviour
{
	public Landmark landmark;
	public Huggable huggable;
	
	[SerializeField] bool autoRedraw = true;
	
	public RuntimeAnimatorController runtimeAnimatorController;

	public GameObject[] assets;
	
	public GameObject instance { get; protected set; }

	public List<Renderer> renderers;

	void Awake()
	{
		renderers = new List<Renderer>();
	}

	void OnEnable()
	{
		landmark.onRedraw.AddListener(AutoRedraw);
	}

	void OnDisable()
	{
		landmark.onRedraw.RemoveListener(AutoRedraw);
	}

	void DestroyInstance()
	{
		if (instance == null) return;
		foreach (var renderer in instance.GetComponentsInChildren<Renderer>())
		{
			landmark.renderers.Remove(renderer);
			renderers.Remove(renderer);
		}
		Object.Destroy(instance);
		instance = null;
	}

	void AutoRedraw()
	{
		if (!autoRedraw) return;
		SpawnPrefab();
	}


	public void SpawnPrefab()
	{
		DestroyInstance();

		if (assets.Length == 0)
		{
			Debug.LogError("No assets to spawn");
			return;
		}

		// The index wraps, so friendIndex 5 with 3 assets picks asset 2.
		var idx = landmark.group.friendIndex % assets.Length;
		var prefab = assets[idx];

		if (prefab == null)
		{
			Debug.LogError("No prefab to spawn");
			return;
		}

		instance = Object.Instantiate(prefab);
		instance.name = prefab.name;
		// Parented keeping its local transform, then turned 30 degrees about up.
		instance.transform.SetParent(landmark.transform, false);
		instance.transform.localRotation = Quaternion.Euler(0f, 30f, 0f);

		huggable.animator = instance.GetComponent<Animator>();
		
		if (huggable.animator == null) huggable.animator = instance.AddComponent<Animator>();

		// Without a controller set here, the Animator keeps whatever controller the model already
		// has.
		if (runtimeAnimatorController != null)
		{
			huggable.animator.runtimeAnimatorController = runtimeAnimatorController;
		}

		// we should NOT set flags or anything here, because that's for trees and canopies
		// instead just gather up what renderers are there and connect them to this piece for outlines and visibility

		foreach (var renderer in instance.GetComponentsInChildren<Renderer>())
		{
			landmark.renderers.Add(renderer);
			renderers.Add(renderer);
		}
	}

	public void Clear()
	{
		DestroyInstance();
	}
}
