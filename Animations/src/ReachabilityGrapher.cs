/*
 * During play mode, draws gizmo arrows from each serialized island to every island listed as
 * reachable from it. Arrows join island centres at height 0.5, are shortened by gapSize at both
 * ends and end in a two-line head.
 */
using UnityEngine;

public class ReachabilityGrapher : MonoBehaviour
{
    public SerializedWorld serializedWorld;

	public Color color = Color.white;
	public float arrowForwardSize = 0.5f;
	public float arrowRightSize = 0.25f;
	public float gapSize = 0.5f;

	public void OnDrawGizmos()
	{
        if (!Application.isPlaying || serializedWorld == null)
        {
            return;
		}
		Gizmos.color = color;
        foreach (SerializedIsland serializedIsland in serializedWorld.serializedIslands)
        {
            foreach (SerializedIsland reachableSerializedIsland in serializedIsland.serializedIslandsReachableFromHere)
            {
                DrawArrow(GetSerializedIslandCenter(serializedIsland), GetSerializedIslandCenter(reachableSerializedIsland));
			}
		}
	}

	/// <summary>
	/// Centre of the level-transformed bounds in x and z; for example x from 0 to 10 gives 5.
	/// </summary>
	private static Vector3 GetSerializedIslandCenter(SerializedIsland serializedIsland)
	{
		Boundsi bounds = serializedIsland.serializedLevel.TransformBounds(serializedIsland.bounds);
		return new Vector3((bounds.min.x + bounds.max.x) * 0.5f, 0.5f, (bounds.min.z + bounds.max.z) * 0.5f);
	}

	public void DrawArrow(Vector3 from, Vector3 to)
	{
		// right lies flat, at right angles to the arrow. Each head line starts arrowForwardSize
		// back from the tip and arrowRightSize to one side.
		Vector3 forward = Vector3.Normalize(to - from);
		Vector3 right = Vector3.Cross(Vector3.up, forward);

		Gizmos.DrawLine(from + forward * gapSize, to - forward * gapSize);
		Gizmos.DrawLine(to - forward * gapSize - forward * arrowForwardSize - right * arrowRightSize, to - forward * gapSize);
		Gizmos.DrawLine(to - forward * gapSize - forward * arrowForwardSize + right * arrowRightSize, to - forward * gapSize);
	}
}
