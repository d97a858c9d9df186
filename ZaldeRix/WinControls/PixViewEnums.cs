namespace ZaldeRix.WinControls
{
	/// <summary>
	/// How PixView scales its image. ByScale: the Scale set last; the fit modes are redone on resize.
	/// </summary>
	public enum PixScaleMode
	{
		ByScale = 0,
		ActualSize,
		FitWidth,
		FitHeight,
		FitPage,
		FitToView = FitPage
	}

	/// <summary>
	/// How PixView scales its image onto the printed page.
	/// </summary>
	public enum PixPrintScaleMode
	{
		BestFit = 0,
		OriginalSize,
		StretchToPage,
		ActualSize = OriginalSize
	}

	/// <summary>
	/// Annotation layer of a PixView: none, painted only, or edited in an AnnotationHost.
	/// </summary>
	public enum AnnotationMode
	{
		None = 0,
		PaintOnly,
		Edit,
		Select = Edit
	}

	/// <summary>
	/// Where the pointer is on a region: the eight resize handles clockwise from the top-left
	/// corner (one step per 45 degrees), inside it, or elsewhere.
	/// </summary>
	public enum CursorPosition
	{
		TopLeft = 0,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,
		Move,
		Default
	}
}
