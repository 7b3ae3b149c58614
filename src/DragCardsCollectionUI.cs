/*
 * Forwards press and drag events from its object to a CardsCollectionUI. The target is either the
 * assigned one or the nearest one found among the object's parents. When the target was found that
 * way, it is searched for again after each release, so it follows any reparenting.
 */
using UnityEngine;

public class DragCardsCollectionUI : MonoBehaviour
{
		public CardsCollectionUI cardsCollection = null;

		Transform _trans = null;
		CardsCollectionUI _collection = null;
		bool _autoFind = false;
		
    //--------------------- OVERRIDE -------------------

		private void OnEnable ()
		{
				_trans = transform;

				// The search runs on enable when the target was found automatically or none is
				// cached yet.
				if (_autoFind || _collection == null)
				{
						FindScrollView();
				}
		}
		
		void FindScrollView ()
		{
				// Try to find the cards collection in the hierarchy
				CardsCollectionUI view = NGUITools.FindInParents<CardsCollectionUI>(_trans);
				
				if (cardsCollection == null)
				{
						cardsCollection = view;
						_autoFind = true;
				}
				else if (cardsCollection == view)
				{
						_autoFind = true;
				}
				
				_collection = cardsCollection;
		}
		
		private void Start () { FindScrollView(); }
	
		private void OnPress (bool pressed)
		{
				// If the public field was changed from outside, the new target is kept and is no
				// longer searched for again.
				if (_autoFind && _collection != cardsCollection)
				{
						_collection = cardsCollection;
						_autoFind = false;
				}
				
				if (cardsCollection && enabled && NGUITools.GetActive(gameObject))
				{
						cardsCollection.OnPress(pressed);
						
						if (!pressed && _autoFind)
						{
								cardsCollection = NGUITools.FindInParents<CardsCollectionUI>(_trans);
								_collection = cardsCollection;
						}
				}
		}
	
		private void OnDrag (Vector2 delta)
		{
				if (cardsCollection && NGUITools.GetActive(this))
				{
						cardsCollection.OnDrag(delta);
				}
		}
}
