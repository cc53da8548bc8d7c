/*
 * A tile piece that broadcasts its eventName through Events.triggerEvent when Invoke is called;
 * with no listeners, nothing happens.
 */
using UnityEngine;
using UnityEngine.Events;

public class Trigger : Piece
{
    public override PieceType type { get { return PieceType.Trigger; } }

    public enum Condition { Invalid, EnterTile, RideRaftFromTile }

    public string eventName;
    public Condition condition = Condition.Invalid;
    
    public Material quadMaterial;

    public void Invoke()
    {
        Events.triggerEvent?.Invoke(this.eventName);
    }
}
