using UnityEngine;

/// <summary>
/// A sliced sprite drawn only up to clippedWidth pixels from its left edge; unset, it is the full
/// width.
/// </summary>
public class UITiledSlicedSprite : UISprite
{
	private int _clippedWidth = -1;

	public int clippedWidth
	{
		get { return _clippedWidth < 0 ? width : _clippedWidth; }
		set { _clippedWidth = Mathf.Max(0, value); }
	}
}
