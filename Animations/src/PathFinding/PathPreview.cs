using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathFinding {
    /// <summary>
    /// Draws the route the player will walk as a line over the tiles, starting from where the player
    /// is along it.
    /// </summary>
    public class PathPreview : MonoBehaviour {
        [SerializeField]
        private LineRenderer lineRenderer;

        [SerializeField]
        private float fadeOutDuration = 0.5f;

        private List<Vector3> points = new List<Vector3>();

        public bool visible {
            get; private set;
        }

        public void ClearPath() {
            points.Clear();
            lineRenderer.positionCount = 0;
        }

        /// <summary>
        /// progress is how far along the path the player is, in tiles: 1.5 is halfway between the
        /// second and third tile. A trimmed path ends at a tile to act on rather than to stand on,
        /// so the line stops halfway to it.
        /// </summary>
        public void SetPath(List<Vector3i> path, float progress, bool trimmed, Vector3 offset) {
            points.Clear();
            if (path.Count == 0) {
                ClearPath();
                return;
            }

            var last = path.Count - 1;
            var start = Mathf.Clamp(progress, 0, last);
            var first = Mathf.FloorToInt(start);
            if (first < last) {
                points.Add(Vector3.Lerp(path[first].ToVector3(), path[first + 1].ToVector3(), start - first) + offset);
            }
            else {
                points.Add(path[first].ToVector3() + offset);
            }
            for (var i = first + 1; i <= last; i++) {
                if (trimmed && i == last) {
                    points.Add(Vector3.Lerp(path[i - 1].ToVector3(), path[i].ToVector3(), 0.5f) + offset);
                }
                else {
                    points.Add(path[i].ToVector3() + offset);
                }
            }

            lineRenderer.positionCount = points.Count;
            for (var i = 0; i < points.Count; i++) {
                lineRenderer.SetPosition(i, points[i]);
            }
        }

        public void Show() {
            StopCoroutine("FadeOutCoroutine");
            visible = true;
            SetAlpha(1);
        }

        public void FadeOut() {
            if (!visible) return;
            visible = false;
            StopCoroutine("FadeOutCoroutine");
            StartCoroutine("FadeOutCoroutine");
        }

        IEnumerator FadeOutCoroutine() {
            float elapsed = 0;
            while (elapsed < fadeOutDuration) {
                elapsed += Time.deltaTime;
                SetAlpha(Easing.Cubic.In(Mathf.InverseLerp(fadeOutDuration, 0, elapsed)));
                yield return null;
            }
            SetAlpha(0);
            ClearPath();
        }

        void SetAlpha(float alpha) {
            var color = lineRenderer.material.color;
            color.a = alpha;
            lineRenderer.material.color = color;
        }
    }
}
