using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI {
    /// <summary>
    /// The pointer event type.
    /// </summary>
    public enum PointerEventType {
        /// <summary>
        /// Lets pointer handling tell mouse input from touch input.
        /// </summary>
        Mouse,
        Touch
    }
}
