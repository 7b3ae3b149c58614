/*
 * One deck button on the decks screen, labelled and given an icon by its armor type. Clicking a
 * locked armor opens the unlock flow. Its callback clicks again, so once the armor is unlocked the
 * click goes on to the listener's OnDeckClick.
 */
using UnityEngine;
using SelroVan.GameData;

public class DeckUI : MonoBehaviour
{
		public UISprite icon = null;
		public UILabel deckName = null;
		public GameObject[] icons = null;
		public AccountData.ArmorType _armorType;
		public ObjectReference armorLock;

		private DecksScreenUI _listener = null;

		public void Prepare(DecksScreenUI listener, AccountData.ArmorType armorType)
		{
				_listener = listener;
				_armorType = armorType;
				LocalizationUtils.LocalizeLabel(deckName, (int) armorType);
				
				// Only the icon at the armor type's index is activated here; the other icons keep
				// their existing state.
				UIUtils.SetActive(icons[(int) armorType], true, false);
				
				armorLock.instance.GetComponent<ArmorLockUI>().Setup(armorType);
		}

		public void OnClick()
		{
				if (!ServerRequest.account.IsArmorUnlocked(_armorType))
				{
						UnlockArmorUtil.Open(ArmorUnlocked, _armorType, armorLock.instance);
				}
				else if (_listener != null)
				{
						_listener.OnDeckClick(_armorType);
				}
		}

		private void ArmorUnlocked(AccountData.ArmorType armorType)
		{
				OnClick();
		}
}
