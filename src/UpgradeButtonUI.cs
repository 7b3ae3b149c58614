/*
 * Sets the button's image by giving every sprite in its list the same sprite name; an empty list
 * changes nothing.
 */
using UnityEngine;


public class UpgradeButtonUI : GameButtonUI
{
	public UISprite[] sprites;

	public void SetImage(string imageName)
	{
		foreach (UISprite sprite in sprites)
		{
			sprite.spriteName = imageName;
		}
	}
}
