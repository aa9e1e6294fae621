/*
 * On each enable, collects the translation keys with the required prefix that IsTranslated accepts
 * for Unknown and puts a random one on the first child FontRenderer.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomStringOnEnable : MonoBehaviour
{
	public string[] phrases;
	public string keyMustStartWith = "CharacterUpsell_";
	
	void Start()
	{
	}
	
	void OnEnable()
	{
		FontRenderer fr = GetComponentInChildren<FontRenderer>();
		
		List<string> possibleKeys = new List<string>();
		
		Translations t = Translations.Instance;
		
		for(int i = 0; i < t.NumTranslations; i++)
		{
			string key = t.GetTranslationKey(i);
			if(key.StartsWith(keyMustStartWith) && t.IsTranslated(i, Translations.SupportedLanguage.Unknown))
			{
				possibleKeys.Add(key);
			}
		}
		
		// With no matching keys, Range(0, 0) gives 0 and an empty list is indexed.
		int indexToChoose = Random.Range(0, possibleKeys.Count);
		fr.translationKey = new TranslationReference(Utils.GetElementOrDefault(possibleKeys, indexToChoose), false);
	}
}
