/*
 * A language picker. Init rebuilds one button per language in the database and highlights the
 * current language, and clicking a button moves the highlight. Confirm applies the highlighted
 * button's language and switches back to the settings object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class LanguagesUI : MonoBehaviour
{
		public GameObject settings = null;
		public GameButtonUI buttonPrefab = null;
		public UIGrid buttonsGrid = null;
		
		private List<GameButtonUI> _buttons = new List<GameButtonUI>();

		public void Init()
		{
				// Old buttons are destroyed immediately, so calling Init again does not leave
				// duplicates.
				_buttons.ForEach(o => { DestroyImmediate(o.gameObject); });
				_buttons.Clear();
				
				// The prefab is active only while it is being copied, so the clones start active;
				// it is hidden again afterwards.
				buttonPrefab.gameObject.SetActive(true);
				
				// create new buttons for all languages
				
				foreach (LanguageData langData in LanguagesDB.Iterator())
				{
						GameButtonUI button = (GameButtonUI)Instantiate(buttonPrefab);
						
						button.SetText(langData.localizedName, false);
						// The button's name holds the language name, which OnConfirmClick reads
						// back.
						button.name = langData.name;
						Utils.ParentTo(button.gameObject, buttonsGrid.transform);
						_buttons.Add(button);
						
						if (Localization.language.Equals(langData.name))
						{
								button.SetHighlight(true);
						}
				}
				
				buttonPrefab.gameObject.SetActive(false);
				buttonsGrid.repositionNow = true;
		}

		public void OnLanguageClick(GameObject collider)
		{
				_buttons.ForEach(b => b.SetHighlight(false));
		
				// Finds the button by comparing the object its message component is on with the
				// clicked collider's object.
				GameButtonUI buttonClicked = _buttons.Find(b => b.buttonMessage.gameObject == collider.gameObject);
				if (buttonClicked != null)
				{
						buttonClicked.SetHighlight(true);
				}
		}

		public void OnConfirmClick()
		{
				// With no button highlighted, the language stays as it was, but the picker still
				// closes.
				GameButtonUI button = _buttons.Find(b => b.IsHighlight());
				if (button != null)
				{
						GameDataManager.SetCurrentLanguage(button.name);
				}
				UIUtils.SetActive(gameObject, false, false);
				UIUtils.SetActive(settings, true, false);
		}

}
