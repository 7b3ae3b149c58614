/*
 * Applies per-object layout overrides once in Awake when the application reports a small screen.
 * Each Modify flag turns on one override: scale, position, tween ends, sprite size, camera field
 * of view, panel size or collection grid. DisableUIAnchor turns off the anchor. On other screens
 * nothing changes except optional deactivation.
 */
namespace SmallScreensUI
{
	using UnityEngine;
	
	public class UIModifier : MonoBehaviour
	{
		public bool ModifyScale;
		/// <summary>
		/// The default comes from ApplicationWrapper.SmallScreenScale when the component is
		/// created, and a value set in the inspector replaces it.
		/// </summary>
		public Vector3 Scale = ApplicationWrapper.SmallScreenScale;
	
		public bool ModifyBoxCollider;

		public bool ModifyPosition;
		public Vector3 Position;

		public bool ModifyTweenPosition;
		public Vector3 TweenPositionFrom;
		public Vector3 TweenPositionTo;

		public bool ModifyTweenScale;
		public Vector3 TweenScaleFrom;
		public Vector3 TweenScaleTo;

		public bool ModifyUISpriteDimensions;
		public Vector2 UISpriteDimensions;
	
		public bool ModifyFieldOfView;
		public float FieldOfView;
	
		public bool ModifyUIPanelSize;
		public Vector2 UIPanelSize;
		
		public bool ModifyCardsCollectionUI;
		public Vector2 CardsCollectionDim;

		public bool DisableUIAnchor;

		public bool DisableOnSmallScreen;
		public bool DisableOnBigScreen;
	
		public void Awake()
		{
			if (!ApplicationWrapper.IsSmallScreen)
			{
				if (DisableOnBigScreen)
				{
					gameObject.SetActive(false);
				}
			
				return;
			}

			// Deactivating here does not stop the overrides below; they are still applied to the
			// inactive object.
			if (DisableOnSmallScreen)
			{
				gameObject.SetActive(false);
			}

			if (ModifyScale)
			{
				transform.localScale = Scale;
			}
			
			if (ModifyPosition)
			{
				transform.localPosition = Position;
			}
			
			if (ModifyTweenPosition)
			{
				TweenPosition tp = GetComponent<TweenPosition>();
				if (tp != null)
				{
					tp.from = TweenPositionFrom;
					tp.to = TweenPositionTo;
				}
			}
			
			if (ModifyTweenScale)
			{
				TweenScale ts = GetComponent<TweenScale>();
				if (ts != null)
				{
					ts.from = TweenScaleFrom;
					ts.to = TweenScaleTo;
				}
			}
			
			if (ModifyUISpriteDimensions)
			{
				UISprite up = GetComponent<UISprite>();
				if (up != null)
				{
					up.width = (int)UISpriteDimensions.x;
					up.height = (int)UISpriteDimensions.y;
				}
			}
			
			if (ModifyFieldOfView)
			{
				Camera c = GetComponent<Camera>();
				if (c != null)
				{
					c.fieldOfView = FieldOfView;
				}
			}
			
			if (ModifyUIPanelSize)
			{
				UIPanel up = GetComponent<UIPanel>();
				if (up != null)
				{
					// Keeps the clip region's centre and replaces only its width and height.
					up.baseClipRegion = new Vector4(up.baseClipRegion.x, up.baseClipRegion.y, UIPanelSize.x, UIPanelSize.y);
				}
			}
			
			if (ModifyCardsCollectionUI)
			{
				CardsCollectionUI cc = GetComponent<CardsCollectionUI>();
				if (cc != null)
				{
					// x sets the column count and y the row count; Reposition then lays the grid
					// out again with the new counts.
					cc.numCol = (int)CardsCollectionDim.x;
					cc.numRow = (int)CardsCollectionDim.y;
                    cc.Reposition();
                }
			}
			
			if (DisableUIAnchor)
			{
				UIAnchor ua = GetComponent<UIAnchor>();
				if (ua != null)
				{
					ua.enabled = false;
				}
			}
		}
	}
}
