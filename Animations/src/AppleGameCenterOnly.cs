/*
 * On Awake, sets its object active to the inverse of activeState.
 */
using UnityEngine;

public class AppleGameCenterOnly : MonoBehaviour
{
	public bool activeState = true;
	public bool excludeTVOS = false;
	
	void Awake ()
	{
		gameObject.SetActive (!activeState);
	}
}
