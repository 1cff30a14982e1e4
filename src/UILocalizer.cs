/*
 * Shows the localized string for key, refreshing on enable and language change.
 */
using UnityEngine;

public class UILocalizer : LittleMissBehaviour 
{
	public string key;

	void OnEnable()
	{
		text.text = StringManager.GetString(key);
	}

	void LateUpdate()
	{	
		if( GameState.Instance.languageChangedThisFrame )
		{
			text.text = StringManager.GetString(key);
		}
	}
}
