// Stand-in for the engine's debug drawing (UnityEngine.Gizmos, UnityEngine.GUILayout): draws nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class GUILayout
    {
        public static void Box(string text) { }
    }
}
