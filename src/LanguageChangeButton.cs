/*
 * Makes a button that switches the game language: it uses the language whose name matches this
 * GameObject's name, its label shows that language's name, and a click stores the language in
 * CurrentLanguage.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageChangeButton : MonoBehaviour
{
	Translations.SupportedLanguage language = Translations.SupportedLanguage.Unknown;

	// Use this for initialization
	void Start ()
	{
		// If no name matches, language stays Unknown; a later match replaces an earlier one.
		for(Translations.SupportedLanguage i = Translations.SupportedLanguage.English; (int)i < Translations.NumSupportedLanguages; i++)
		{
			Translations.Language languageObj = Translations.Instance.GetLanguage(i);
			if(languageObj.name == this.name)
			{
				language = i;
			}
		}

		//set text in the button
		FontRenderer ft = GetComponentInChildren<FontRenderer>();
		if(ft != null)
		{
			ft.SetActualText(Strings.LocaleLanguageName.GetTranslationForLanguage(this.language));
		}

		MeshButton mb = GetComponent<MeshButton>();
		if(mb != null)
		{
			mb.onClick.AddListener(ChangeToThisLanguage);
		}

		// Called again here because Unity runs OnEnable before Start, when language was still
		// Unknown.
		OnEnable();
	}

	public void ChangeToThisLanguage()
	{
		Inventory.Instance.CurrentLanguage.Value = (int)this.language;
		Game.Instance.IsSelectingLanguage = false;
	}

	public void OnEnable()
	{
		if(Translations.Instance.currentLanguage == language)
		{
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(this.gameObject);
		}
	}
}
