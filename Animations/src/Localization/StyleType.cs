namespace Localization {
	/// <summary>
	/// Text styles; each value indexes LanguageStyles.styleTags, so the order must match it.
	/// </summary>
	public enum StyleType {
		Label,
		Title,
		PlaqueTitle,
		Plaque,
		Friend,
		MultipliedTitle,
	}
}
