namespace Persistence
{
	/// <summary>
	/// Brings save JSON of older layouts up to the current one before it is parsed. The current
	/// layout is the only one written, so its JSON passes through unchanged.
	/// </summary>
	public static class SaveUpdater
	{
		public static string Update( string json)
		{
			return json;
		}
	}
}
