// Stand-in for libraries that the game's files name only in a `using` line (Boo.Lang's List<T> is the one type used).
namespace Anigra { internal static class Marker { } }
namespace DotNetUtils { internal static class Marker { } }
namespace Voltage { internal static class Marker { } }
namespace Metrics { internal static class Marker { } }
namespace LightBuzz.Archiving { internal static class Marker { } }
namespace Rewired.Utils { internal static class Marker { } }
namespace Rewired.UI.ControlMapper { internal static class Marker { } }

namespace Boo.Lang
{
	/// <summary>The Boo runtime's list, used by AutoHugger like a List&lt;T&gt;.</summary>
	public class List<T> : System.Collections.Generic.List<T>
	{
		public List() { }
		public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
	}
}
