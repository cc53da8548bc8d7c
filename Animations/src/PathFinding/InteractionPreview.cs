/*
 * Draws a preview arrow from start to end as two line segments, a shaft and an end cap at most
 * capLength long, and can fade both out over time. SetPosition rebuilds the geometry, while Show
 * and FadeOut switch the visible flag and the alpha. FadeOut runs the fade coroutine by name, and
 * Show stops that coroutine and restores full alpha. Both renderers take the line material's
 * color, so one alpha drives them together.
 */
using System.Collections;
using UnityEngine;

namespace PathFinding {
    public class InteractionPreview : MonoBehaviour {
        [SerializeField]
        private LineRenderer lineRenderer;
        [SerializeField]
        private LineRenderer capRenderer;

        [SerializeField]
        private float capLength = 0.5f;

        [SerializeField]
        private float fadeOutDuration = 0.5f;

        public bool visible {
            get; private set;
        }

        /// <summary>
        /// Re-enabling always starts visible at full alpha, whatever alpha an earlier fade left.
        /// </summary>
        private void OnEnable() {
            visible = true;
            var color = lineRenderer.material.color;
            color.a = 1;
            lineRenderer.material.color = color;
            capRenderer.material.color = color;
        }

        public void Clear() {
            lineRenderer.positionCount = 0;
            capRenderer.positionCount = 0;
        }

        public void SetPosition(Vector3 start, Vector3 end, Vector3 direction, Vector3? offset = null) {
            if (start == end) {
                Clear();
                return;
            }
            var delta = end - start;
            var distance = delta.magnitude;
            // The arrow is hidden when end lies behind start relative to direction.
            if (Vector3.Dot(direction, delta) < 0) {
                Clear();
                return;
            }
            // With distance 2 and capLength 0.5, middle sits 1.5/2 of the way along; if distance
            // is under capLength, middle equals start and the arrow is all cap.
            var middle = start + delta * (distance - Mathf.Min(capLength, distance)) / distance;

            var o = offset ?? Vector3.zero;
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, start + o);
            lineRenderer.SetPosition(1, middle + o);

            capRenderer.positionCount = 2;
            capRenderer.SetPosition(0, middle + o);
            capRenderer.SetPosition(1, start + delta + o);
            // Short arrows get thinner caps: distance 0.25 with capLength 0.5 gives 0.3, reaching
            // the 0.6 maximum once distance reaches capLength.
            capRenderer.widthMultiplier = Mathf.Clamp(0.6f * distance / capLength, 0, 0.6f);
        }

        public void Show() {
            // FadeOut clears visible before fading, so calling Show mid-fade passes this check and
            // restores full alpha.
            StopCoroutine("FadeOutCoroutine");
            if (visible) return;
            visible = true;

            var color = lineRenderer.material.color;
            color.a = 1;
            lineRenderer.material.color = color;
            capRenderer.material.color = color;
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
                var color = lineRenderer.material.color;
                // InverseLerp runs from 1 at the start of the fade to 0 at fadeOutDuration,
                // clamped, before easing.
                color.a = Easing.Cubic.In(Mathf.InverseLerp(fadeOutDuration, 0, elapsed));
                lineRenderer.material.color = color;
                capRenderer.material.color = color;
                yield return null;
            }
            var c = lineRenderer.material.color;
            c.a = 0;
            lineRenderer.material.color = c;
            capRenderer.material.color = c;
        }
    }
}
