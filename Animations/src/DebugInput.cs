using Rewired;
using UnityEngine;

/// <summary>
/// Logs joysticks present when enabled, those connected or disconnected later, and which players
/// hold each one.
/// </summary>
public class DebugInput : MonoBehaviour
{
    private void OnEnable()
    {
        foreach (var controller in ReInput.controllers.Joysticks)
        {
            Debug.Log($"Joystick {controller.name} ({controller.id}) already connected");
            foreach (var player in ReInput.players.Players)
            {
                if (player.controllers.ContainsController(ControllerType.Joystick, controller.id))
                {
                    Debug.Log($" - Assigned to player {player.id}");
                }
            }
        }

        // Subscribe to Controller Connection Events
        ReInput.ControllerConnectedEvent += (args) =>
        {
            if (args.controllerType != ControllerType.Joystick)
            {
                return;
            }

            Debug.Log($"Joystick {args.name} ({args.controllerId}) connected");

            // Check if any Players are already assigned to controllers of this type and id
            foreach (var player in ReInput.players.Players)
            {
                // Check if this Player is assigned this Joystick
                if (player.controllers.ContainsController(ControllerType.Joystick, args.controllerId))
                {
                    Debug.Log($" - Assigned to player {player.id}");
                }
            }
        };

        ReInput.ControllerDisconnectedEvent += (args) =>
        {
            if (args.controllerType != ControllerType.Joystick)
            {
                return;
            }

            Debug.Log($"Joystick {args.name} ({args.controllerId}) disconnected");

            // Check if any Players are already assigned to controllers of this type and id
            foreach (var player in ReInput.players.Players)
            {
                // Check if this Player is assigned this Joystick
                if (player.controllers.ContainsController(ControllerType.Joystick, args.controllerId))
                {
                    Debug.Log($" - Assigned to player {player.id}");
                }
            }
        };
    }
}
