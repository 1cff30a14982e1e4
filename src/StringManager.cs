using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Static store of the loaded text, keyed by each string's name attribute. Lookups return null
/// until LoadStrings has succeeded.
/// </summary>
public class StringManager : MonoBehaviour 
{
	// the language, gotten from the phone...
	// note that this does not change midsession...
	static private Dictionary<string, string> 		stringDict;
	static private Dictionary<string, string> 		processedStringDict = new Dictionary<string, string>();
	static private Dictionary<string, string> 		stringReplacementMap = new Dictionary<string, string>(20);		// sometimes we replace a string of text with another string, or a variable

	static private SystemLanguage 					currentLanguage;

	// callback for when we have loaded our strings
	public static Action OnLoadStrings = delegate{};

	public static SystemLanguage CurrentLanguage 
	{
		get { return currentLanguage; }
	}

	// get the root resources path, to find the proper strings file
	static public void LoadStrings( SystemLanguage language ) 
	{		
		// make the rsrc path based on the language
		string resourcesPath = "Localized/" + language + "/Strings";			
		// The path comes from the enum name. SystemLanguage.French gives
		// "Localized/French/Strings".
		TextAsset textAsset = (TextAsset)Resources.Load(resourcesPath,typeof(TextAsset));

		// fallback to english
		if( textAsset == null )
		{
			resourcesPath = "Localized/" + SystemLanguage.English + "/Strings";			
			textAsset = (TextAsset)Resources.Load(resourcesPath,typeof(TextAsset));
		}

		// A UnityEngine.Object tests false when null. If neither file loads, the existing
		// dictionaries are kept and OnLoadStrings is not raised.
		if( textAsset )
		{
			// cache the current language ( this does not change after the session starts )
			currentLanguage = language;
			// setup the parser
			XMLParser parser = new XMLParser();

			XMLNode node = parser.Parse(textAsset.text);

			// The file must have a resources element with string children. Only the first
			// resources element is read.
			XMLNode resources = (XMLNode)node.GetNodeList("resources")[0];
			XMLNodeList texts = resources.GetNodeList("string");
			
			// Built fresh on each load, so keys from an earlier file do not carry over.
			stringDict = new Dictionary<string, string>(texts.Count);
		
			foreach(XMLNode theString in texts) 
			{							
				string 		key 		= (string)theString["@name"];
				string 		raw_value 	= (string)theString["_text"]; // "string" fields from xml come in as "_text"
				
				// With duplicate names the first entry wins. Later ones are logged and dropped.
				if(stringDict.ContainsKey(key)) 
				{
					Debug.LogError("Found the same string name twice: " + key);
				} 
				else 
				{					
					stringDict.Add(key, raw_value);
				}
			}

			OnLoadStrings();
		}
		else
		{	
			Debug.LogWarning("Could not find Strings file at Resources path " + resourcesPath );
			return;
		}				
	}
	
	/// <summary>
	/// Lookup order is processed text first, then raw text. Null is returned when strings aren't
	/// loaded or the key is missing.
	/// </summary>
	static public string GetString(string key, bool warnIfMissing = true)
	{
		if( stringDict == null )
		{
			Debug.LogWarning("Strings not loaded, request for string with key:" + key );
			return null;
		}
		else if( processedStringDict.ContainsKey(key) )
			return processedStringDict[key];
		else if(!stringDict.ContainsKey(key))
		{
			if( warnIfMissing ) 
				Debug.LogError("Couldn't find string with key: " + key);
			
			return null;
		}
		
		return stringDict[key];
	}

	static public bool IsLanguageSupported( SystemLanguage language )
	{
		bool result = false;

		switch( language )
		{
		case SystemLanguage.English:
			result = true;
			break;

		default:
			Debug.LogWarning("Prune does not currently support " + language + " localization!");
			break;
		}

		return result;
	}
	// transform the raw values into processed data
	static private string  ProcessString( string rawValue )
	{
		string processedString = rawValue;
		// Only text containing "[BTN_" goes through the replacement map. All other text passes
		// through unchanged.
		if( rawValue.Contains("[BTN_")) 
		{					
			processedString = ProcessButtonReplacement(rawValue);
		}						
		
		return processedString;
	}
	
	static private string ProcessButtonReplacement( string rawValue )
	{
		// do the replacements
		foreach(KeyValuePair<string,string> pair in stringReplacementMap) 
		{				
			// Each key is applied in turn to the text the earlier replacements produced.
			if( rawValue.Contains(pair.Key)) 
			{
				rawValue = rawValue.Replace(pair.Key, pair.Value);
			}
		}		
		
		return rawValue;
	}
	
	// set the string replacement value
	static public void SetReplacement( string key, string val )
	{
		// A new value only shows up after the next ProcessStringReplacements call.
		if( !stringReplacementMap.ContainsKey(key) )
			stringReplacementMap.Add(key, val);
		else			
			stringReplacementMap[key] = val;
		
	}
	/// <summary>
	/// Re-used for the run time setting of the GUI strings
	/// </summary>
	static public void ProcessStringReplacements()
	{
		// there is a chance this gets called when play starts up as well
		// if the strings haven't been loaded yet...
		if( stringDict != null )
		{
			// Cleared first so Add does not throw on keys left from the previous pass.
			processedStringDict.Clear();
			
			foreach(KeyValuePair<string,string> pair in stringDict) 
			{	
				// format the strings
				string processedString = ProcessString( pair.Value );				
				processedStringDict.Add( pair.Key, processedString );
			}
			
			// Raised again so listeners pick up the processed text.
			OnLoadStrings();		
		}
		else
		{
			Debug.Log ("StringManager.ProcessStringReplacements called before loading strings!");
		}
	}
}
