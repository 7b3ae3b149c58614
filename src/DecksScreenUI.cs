/*
 * A screen with one deck button per armor type. Choosing one hands the user account and that armor
 * to the deck editor and switches to the editor.
 */
using UnityEngine;
using SelroVan.GameData;

public class DecksScreenUI : SwitchableScreen
{
		public DeckCardsEditorUI deckCardsEditor = null;
		public DeckUI[] decks = null;
		
		private AccountData.ArmorType _currentDeck = (AccountData.ArmorType)(-1);
		
		//--------------------- OVERRIDE ---------------------------

		protected override void Prepare()
		{
				windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);

				// Assumes decks holds at least ARMORS_COUNT entries, indexed by the armor type's
				// value.
				for (int i = 0; i < AccountData.ARMORS_COUNT; i++)
				{
						decks[i].Prepare(this, (AccountData.ArmorType) i);
				}
		}
		
		protected override void OnActivated()
		{
		}

		public void OnDeckClick(AccountData.ArmorType armorType)
		{
				deckCardsEditor.SetUserAndDeck(SingletonOneScene<LobbyLogic>.Instance().GetUserAccount(), armorType);
				ActivateScreen(deckCardsEditor);
		}
}
