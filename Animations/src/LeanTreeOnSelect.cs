/*
 * Tilts a tree's trunk and canopy toward the cursor, or toward a direction set with SetDirection,
 * while held, then springs them back upright after release. StartLean begins the lean, and
 * StopLean, also run on the cursorUp event, releases it. Each LateUpdate steps damped springs for
 * the force and a sideways cursor offset until the force settles, then stops touching the
 * rotations.
 */
using UnityEngine;

public class LeanTreeOnSelect : MonoBehaviour {
    public TreeLog tree;

    private Vector3 axis = Vector3.zero;
    private Vector3 direction = Vector3.zero;
    private MaterialPropertyBlock properties;

    private bool released = true;
    private bool isLeaning = false;
    private float force = 0;

    private float forceSpeed = 0;
    private float forceAccel = 5.5f;
    private float xOff = 0;
    private float xSpeed = 0;
    private float xAccel = 5.5f;
    private float xInit = 40;

    private Vector3i leanDirection = Vector3i.zero;

    void OnEnable() {
        properties = new MaterialPropertyBlock();
        Events.cursorUp += MouseUp;
    }

    void OnDisable() {
        Events.cursorUp -= MouseUp;
    }

    void LateUpdate() {
        UpdateProperties();
    }

    void UpdateProperties() {
        if (!isLeaning) return;
        // Damped spring pulling the sideways cursor offset back to zero; StartLean sets its speed
        // to plus or minus 40, so the aim sways briefly at the start of a lean.
        xSpeed += (0-xOff)/xAccel;
        xSpeed *= .8f;
        xOff += xSpeed;
        if (!released) {
            Vector3 dir;
            // A direction from SetDirection overrides the cursor, at twice its unit length.
            if (leanDirection != Vector3i.zero) {
                dir = 2 * leanDirection.ToVector3();
            } else {
                dir = GameplayCamera.MainCamera.ScreenPointOnWorldPlane(
                    Input.mousePosition + new Vector3(xOff, 0, 0), 
                    tree.position.y * .25f)  - tree.transform.position;
            }

            // Force grows with distance and is capped at 1: a distance of 1.5 or more gives 1, and
            // a distance of 0.375 gives sqrt(0.25) = 0.5.
            force = Mathf.Sqrt(Mathf.Min(1, dir.magnitude / 1.5f));
            axis = Vector3.Cross(Vector3.up, dir);
        } else {
            Vector3 dir = Vector3.zero;
            // After release the force itself rides a damped spring toward zero.
            forceSpeed += (0-force)/forceAccel;
            forceSpeed *= .8f;
            force += forceSpeed;
            // Once both force and its speed are under 0.1 the lean ends, so later frames return
            // early and stop rewriting the rotations.
            if (Mathf.Abs(force) < .1f && Mathf.Abs(forceSpeed) < .1f) {
                force = 0;
                isLeaning = false;
            }
        }
        
        // A force of 1 tilts 4.5 degrees (1 × 0.025 × 180) about the axis perpendicular to the
        // lean direction, applied on top of each part's spawn rotation.
        Quaternion dq = Quaternion.AngleAxis(force * .025f * 180, axis);
        if (tree.trunk.instance != null) {
            tree.trunk.instance.transform.localRotation = dq * tree.trunk.GetSpawnRotation();
        }

        if (tree.canopy.instance != null) {
            tree.canopy.instance.transform.localRotation = dq * tree.canopy.GetSpawnRotation();
        }
    }

    void MouseUp() {
        StopLean();
    }

    public void StartLean() {
        isLeaning = true;
        released = false;
        xSpeed = xInit * (Random.value < .5f ? -1 : 1);
        leanDirection = Vector3i.zero;
        Globals.simulator.sounds.treeTapStart.Play();
    }

    public void SetDirection(Vector3i direction) {
        leanDirection = direction;
    }

    public void StopLean() {
        if (isLeaning) {
            released = true;
            // Gives the release a push toward zero three times the spring's usual step, so the
            // tree starts back quickly.
            forceSpeed = (0 - force) / forceAccel * 3;
            leanDirection = Vector3i.zero;
            Globals.simulator.sounds.treeTapStop.Play();
        }
    }
}
