/*
 * Holds the scene references for one control remapping row: a locked prompt icon, action prompt
 * icons, a button, a label and a listening display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;

public class ControlRemapperItem : MonoBehaviour
{
	public ControlActionImage lockedControlIcon;
	public ControlActionImage[] actionIcons;
	public Button button;
	public TextMeshProUGUI text;
	public GameObject listeningDisplay;

	/// <summary>
	/// These three fields are marked NonSerialized, so Unity never saves them with the scene and
	/// code must assign them at runtime.
	/// </summary>
	[System.NonSerialized]
	public InputAction action;
	[System.NonSerialized]
	public AxisRange actionRange;
	[System.NonSerialized]
	public ControlRemappingSO.RemapItem remapItem;

	void Start()
	{

	}

	void Update()
	{

	}
}
