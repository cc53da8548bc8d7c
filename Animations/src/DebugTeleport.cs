/*
 * Debug camera controls that run only in the DebugTeleport game state. Scrolling zooms the
 * OffsetCamera, and dragging with the left button pans it across the y = 0 plane. A double click
 * teleports the player to a spawn point on the clicked island, or onto the clicked land.
 */
using UnityEngine;

public class DebugTeleport : MonoBehaviour
{
    [SerializeField]
    private OffsetCamera offsetCamera;
    [SerializeField]
    private Board board;
    [SerializeField]
    private Progress progress;
    [SerializeField]
    private Simulator simulator;

    private Vector3 dragStart;
    private float lastMouseClickTime;

    private void Update()
    {
        if (!GameState.Is(GameState.DebugTeleport))
        {
            return;
        }

        if (Input.mouseScrollDelta.y != 0)
        {
            // The zoom step scales with the square root of distance: at distance 16, one scroll
            // notch up subtracts 4.
            offsetCamera.distance += Mathf.Sqrt(Mathf.Abs(offsetCamera.distance)) * -Input.mouseScrollDelta.y;
        }

        if (Input.GetMouseButtonDown(0))
        {
            dragStart = offsetCamera.camera.ScreenPointOnWorldPlane(Input.mousePosition, 0.0f);

            float time = Time.realtimeSinceStartup;
            // Real time ignores time scale; every press updates lastMouseClickTime, so a third
            // quick click triggers again.
            if ((time - lastMouseClickTime) < 0.5f)
            {
                var position = dragStart.ToVector3i();
                // Don't want the height, only the column on the grid.
                position.y = 0;

                var land = board.GetPieceAt<Land>(position);
                if (land && land.island)
                {
                    var island = land.island;
                    var piece = island.GetActiveOrPassiveSpawnPoint(progress.profile);
                    // Falls back from the island's spawn point to its level's, then to the land's
                    // top and direction.
                    if (!piece)
                    {
                        piece = island.level.GetActiveOrPassiveSpawnPoint(progress.profile);
                    }

                    if (piece)
                    {
                        simulator.TeleportPlayerTo(piece.pieceState);
                    }
                    else
                    {
                        simulator.TeleportPlayerTo(new Piece.PieceState()
                        {
                            position = land.top,
                            direction = land.direction
                        });
                    }
                }
            }
            lastMouseClickTime = time;
        }
        else if (Input.GetMouseButton(0))
        {
            var cur = offsetCamera.camera.ScreenPointOnWorldPlane(Input.mousePosition, 0.0f);
            var offset = cur - dragStart;
            offset.y = 0;
            offsetCamera.position -= offset;

            // Resample under the moved camera so the next frame's delta is measured from where the
            // cursor now points.
            dragStart = offsetCamera.camera.ScreenPointOnWorldPlane(Input.mousePosition, 0.0f);
        }
    }
}
