/*
 * Static helpers that turn localization keys into text for NGUI labels. LocalizeLabel rewrites the
 * numeric suffix of a label's UILocalize key and looks it up. LocalizeCardData and
 * LocalizeQuestCondition then replace {name} placeholders with values from a card or a quest
 * condition. LocalizeText runs string.Format and then expands <key> tags through further lookups.
 * The rest picks a language name from the system language and counts loading hints.
 */
using UnityEngine;
using System;

using System.Text.RegularExpressions;
using SelroVan.GameData;
using SelroVan.QuestEvents;

public static class LocalizationUtils 
{
	/// <summary>
	/// Returned by GetDefaultLanguageName when the system language matches none of its cases.
	/// </summary>
	public static string DEFAULT_LANGUAGE = "English";
	
	public static void LocalizeLabel(UILabel label, int parameter)
	{
		UILocalize component = label.GetComponent<UILocalize>();
		if (component == null)
		{
			Debug.LogError("No localize component on label");
			return;
		}
		// Everything up to and including the last underscore is kept, so key "upgrade_name_0" with
		// parameter 17 becomes "upgrade_name_17".
		int index = component.key.LastIndexOf("_", StringComparison.Ordinal);
		if (index == -1)
		{
			Debug.LogError("Localize key does not contain '_' symbol");
			return;
		}
		// The component's key is changed in place, so a later call replaces this suffix again
		// rather than appending to it.
		component.key = component.key.Substring(0, index + 1) + parameter;
		// A missing key blanks the label instead of showing the raw key.
		if (!Localization.Exists(component.key))
			label.text = string.Empty;
		else
			LocalizationUtils.SetLabelText(label, component.key);
	}
	
    public static void SetLabelText(UILabel label, string text)
    {
		// An empty or null key is assigned as is, with no lookup.
		if(!String.IsNullOrEmpty(text))
			text = Localization.Get(text);

		label.text = text;
    }

	public static void LocalizeCardData(UILabel label, CardData card, int parameter)
	{
		LocalizeLabel(label, parameter);
		// After a missing key the text is empty, and ConvertCardStringTemplate returns empty text
		// unchanged.
		label.text = ConvertCardStringTemplate(label.text, card);
	}
	
	public static string LocalizeQuestCondition(QuestCondition questCondition)
	{
		string textId = questCondition.GetTextId();
		if (string.IsNullOrEmpty(textId))
			return questCondition.ToString();

		string text = Localization.Get(textId);
		// The lazy match gives "{a} and {b}" two matches rather than one spanning both, and each
		// inner name goes to GetParamFromQuestCondition.
		text = Regex.Replace(text, @"\{(.+?)\}", (obj) => GetParamFromQuestCondition(obj.Groups[1].Value, questCondition));
		return text;
	}
	
	private static string ConvertCardStringTemplate(string str, CardData card)
	{
		if (String.IsNullOrEmpty(str))
		{ 
			return str;
		}
		
		str = Regex.Replace(str, @"\{(.+?)\}", (obj) => GetParamFromCard(obj.Groups[1].Value, card));
		return str;
	}
	
	/// <summary>
	/// Resolves one placeholder name to a card value, and returns the bare name (braces dropped)
	/// when no branch matches or an index is out of range.
	/// </summary>
	private static string GetParamFromCard(string param, CardData card)
	{
		if (string.IsNullOrEmpty(param))
			return param;
		
		string result = param;
		// Only the last character is read, so "action_parameter2" gives index 2, and a name ending
		// in a letter gives -1, which fails every range check.
		int paramIndex = ConvertLastCharToInt(param);
		if (param.Equals("attack"))
		{
			result = card.GetDamage().ToString();
		}
		else if (param.Equals("accuracy"))
		{
			result = card.accuracy.ToString();
		}
		else if (param.Equals("heal"))
		{
			result = card.actionParameters[0].ToString();
		}
		else if (param.Equals("overwatch"))
		{
			result = card.actionParameters[1].ToString();
		}
		else if (param.Equals("effort"))
		{
			// Effort shows the magnitude, so a stored -3 appears as 3.
			result = Mathf.Abs(card.actionParameters[0]).ToString();
		}
		else if (param.Equals("ammo_capacity"))
		{
			result = card.ammoCapacity.ToString();
		}
		else if (param.Equals("move_points_bonus"))
		{
			result = card.movePoints.ToString();
		}
		else if (param.Equals("range"))
		{
			result = card.range.ToString();
		}
		else if (param.StartsWith("action_parameter") && IndexInsideRange(paramIndex, card.actionParameters))
		{
			result = card.actionParameters[paramIndex].ToString();
		}
		else if (param.StartsWith("additional_action_parameter") && IndexInsideRange(paramIndex, card.additionalActionParameters))
		{
			result = card.additionalActionParameters[paramIndex].ToString();
		}
		else if (param.StartsWith("trigger_action_parameter") && card.isTrigger && IndexInsideRange(paramIndex, card.triggerActionParameters))
		{
			result = card.triggerActionParameters[paramIndex].ToString();
		}
		else if (param.StartsWith("trigger_condition1_param") && card.isTrigger && IndexInsideRange(paramIndex, card.triggerParameters))
		{
			result = card.triggerParameters[paramIndex].ToString();
		}
		else if (param.StartsWith("trigger_condition2_param") && card.isTrigger && IndexInsideRange(paramIndex + 2, card.triggerParameters))
		{
			result = card.triggerParameters[paramIndex + 2].ToString();
		}
		return result;
	}
	
	private static string GetParamFromQuestCondition(string param, QuestCondition condition)
	{
		if (string.IsNullOrEmpty(param))
			return param;
		
		string result = param;
		// Only names with this prefix are looked up, and the dictionary is keyed by the trailing
		// digit; any other name comes back unchanged.
		if (param.StartsWith("quest_condition_param"))
		{
			int paramIndex = ConvertLastCharToInt(param);
			if (condition.parameters.ContainsKey(paramIndex))
				result = condition.parameters[paramIndex].ToString();
		}
		return result;
	}
	
	/// <summary>
	/// Returns the final character as a digit 0–9, or -1; callers pass names already checked to be
	/// non-empty.
	/// </summary>
	private static int ConvertLastCharToInt(string str)
	{
		int result = -1;
		if (!int.TryParse(str.Substring(str.Length - 1, 1), out result))
		{
			result = -1;
		}
		return result;
	}
	
	private static bool IndexInsideRange(int index, int[] array)
	{
		// A null array counts as out of range.
		return array != null && index >= 0 && index < array.Length;
	}

	public static void LocalizeLabelText(UILabel label, params object[] args)
	{
		UILocalize component = label.GetComponent<UILocalize>();
		if (component == null)
		{
			Debug.LogError("No localize component on label");
			return;
		}
		label.text = LocalizeText(component.key, args);
	}

	public static string LocalizeText(string textId, params object[] args)
	{
        // Formatting happens before tag expansion, so format arguments may themselves contain
        // <key> tags.
        string text = Localization.Get(textId);
        if (args != null)
        {
            text = string.Format(text, args);
        }
        
        int closingBracePos;
        // Each pass takes the first '>' and the nearest '<' before it, so inner tags expand first:
        // "Press <btn_ok> now" becomes "Press " + Get("btn_ok") + " now". The loop rescans, so
        // tags inside looked-up text are expanded too.
        while ((closingBracePos = text.IndexOf('>')) > 0)
        {
            int  openBracePos = text.LastIndexOf('<', closingBracePos);
            if (openBracePos == -1)
            {
                Debug.LogError("No matching opening brace in text: " + text);
                break;
            }
            string keyWord = text.Substring(openBracePos + 1, closingBracePos - openBracePos - 1);
            text = text.Substring(0, openBracePos) + Localization.Get(keyWord) + 
                    text.Substring(closingBracePos + 1, text.Length - closingBracePos - 1);
        }
        
		return text;
	}

	/// <summary>
	/// Relies on Localization.Get returning the key itself when it is missing. With loading_hint_0
	/// to loading_hint_2 present the result is 3, one past the last id; with no loading_hint_0 it
	/// is -1.
	/// </summary>
	public static int FindMaxLoadingHintId()
	{
		int result = 0;
		string key = "loading_hint_" + result;
		while (!Localization.Get(key).Equals(key))
		{
			result++;
			key = "loading_hint_" + result;
		}
		return (result > 0) ? result : -1;
	}
	
	public static string GetDefaultLanguageName()
	{
		string language = DEFAULT_LANGUAGE;
		// Only eight system languages are mapped, and every other one keeps the default.
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Russian:
				language = "Russian";
				break;
				
			case SystemLanguage.German:
				language = "German";
				break;
				
			case SystemLanguage.Spanish:
				language = "Spanish";
				break;
				
			case SystemLanguage.Italian:
				language = "Italian";
				break;
				
			case SystemLanguage.French:
				language = "French";
				break;
				
			case SystemLanguage.Chinese:
				language = "Chinese";
				break;

			case SystemLanguage.Korean:
				language = "Korean";
				break;

			case SystemLanguage.Japanese:
				language = "Japanese";
				break;
		}

		return language;
	}
	
	public static bool IsNewLang(string langName)
	{
		// The check is an exact, case-sensitive match, so "English" and "Russian" give false.
		string[] languages = {"German", "Spanish", "Italian", "French", "Chinese", "Korean", "Japanese"};

		return Array.Exists(languages, (lang) => lang.Equals(langName));
	}
}
