/*
 * Loads the interface text for the current language into a tree of XmlSerializer-mapped classes,
 * then announces it with DATA_LOADED. The nested classes mirror a ui root with fields, endgame,
 * tips, training and abilities sections. Later lookups match ids without regard to case and turn
 * literal backslash-n sequences into real line breaks. The ability text lookups return an empty
 * entry instead of null when an id is missing.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

public class DataController : DataManager 
{
	/// <summary>
	/// The root element must be named ui for deserialization to match this class.
	/// </summary>
	[XmlRootAttribute("ui")]
	[System.Serializable]
	public class XMLObj
	{
		[XmlElement("fields")]
		public XMLFields fields;
		
		[XmlElement("endgame")]
		public XMLFields endgame;
		
		[XmlElement("tips")]
		public XMLTips tips;
		
		[XmlElement("training")]
		public XMLFields training;
		
		[XmlElement("abilities")]
		public XMLAbilityTypes abilities;
	}

	[System.Serializable]
	public class XMLFields
	{
		/// <summary>
		/// Marking an array with XmlElement maps each repeated field element directly under its
		/// parent, with no wrapping element.
		/// </summary>
		[XmlElement("field")]
		public XMLField[] field;
	}
	
	[System.Serializable]
	public class XMLField
	{
		[XmlAttribute("id")]
		public string id;
		
		/// <summary>
		/// The id comes from an attribute and the display text from the element's inner text.
		/// </summary>
		[XmlText]
		public string Name;
	}
	
	[System.Serializable]
	public class XMLTips
	{
		[XmlElement("tip")]
		public XMLTip[] tip;
	}
	
	[System.Serializable]
	public class XMLTip
	{		
		[XmlElement("title")]
		public string title;
		
		[XmlElement("body")]
		public string body;

	}
	
	[System.Serializable]
	public class XMLAbilityTypes
	{
		[XmlElement("active")]
		public XMLAbilities active;
		
		[XmlElement("player")]
		public XMLAbilities player;
		
		[XmlElement("rare")]
		public XMLAbilities rare;

		/// <summary>
		/// The dark group is read only by GetDarkAbilityText, never by GetAbilityText.
		/// </summary>
		[XmlElement("dark")]
		public XMLAbilities dark;
	}
	
	[System.Serializable]
	public class XMLAbilities
	{
		[XmlElement("ability")]
		public XMLAbility[] abilities;
	}

	[System.Serializable]
	public class XMLAbility
	{
		[XmlAttribute("id")]
		public string id;
		
		[XmlElement("name")]
		public string name;
		
		[XmlElement("description")]
		public string description;
	}

	// Controller
	public static DataController controller;
	[HideInInspector]	// Condensed data
	public XMLObj gameData;

	// Awake
	public override void Awake()
	{
		// The static controller is assigned before base.Awake runs, as in AchievementController.
		if(!createdInstance)
			controller = this;

		base.Awake();
	}

	// Load
	public override void Load()
	{
		base.Load();
		
		// With no language files, an error is logged, gameData stays unset and DATA_LOADED is not
		// sent.
		if(LanguageDataFiles.Length >= 1)
		{
			// Called after loading called in DataManager class
			LanguageDataFile languageDataFile = GetLanguageBasedOnName(CurrentLanguage);
			Debug.Log("Using " + languageDataFile.Name + " interface language");
			
			// Load + serialize data xml
			gameData = DeserializeXML<XMLObj>(languageDataFile.InterfaceXMLFile.ToString()); 
			Debug.Log("XML data loaded and serialized!");
			
			// Data loaded
			EventManager.instance.dispatchEvent(new GameEvent(GameEvent.DATA_LOADED));
		}
		else
		{
			Debug.LogError("No LanguageDataFiles assigned!");
		}
	}

	// Get ability text
	public XMLAbility GetAbilityText(Ability.AbilityType Type, string ID)
	{
		XMLAbility returnAbility = null;
		XMLAbility[] abilities = null;
		
		// Get xml abilities
		// Active abilities
		if(Type == Ability.AbilityType.Active)
		{
			abilities = gameData.abilities.active.abilities;
		}
		// Player Abilities
		else if(Type == Ability.AbilityType.Player)
		{
			abilities = gameData.abilities.player.abilities;
		}
		// Rare abilities
		else if(Type == Ability.AbilityType.Rare)
		{
			abilities = gameData.abilities.rare.abilities;
		}
		
		// Find ability by string id
		for(int i = 0; i < abilities.Length; ++i)
		{
			// Ids are lowercased on both sides, so Bonus and bonus match. If ids repeat, the first
			// entry wins.
			if(abilities[i].id.ToLower() == ID.ToLower())
			{
				returnAbility = abilities[i];
				break;
			}
		}
		
		// Null safety
		if(returnAbility == null)
		{
			// A missing id returns an entry with empty text instead of null.
			returnAbility = new XMLAbility { name = string.Empty, description = string.Empty };
			Debug.Log("Could not find text for : " + ID + " " + Type.ToString() + " ability!");
		}
		
		// The converted text is written back into the entry held in gameData. Later calls find no
		// backslash-n left, so converting again has no further effect.
		returnAbility.name = ConvertLineBreaks(returnAbility.name);
		returnAbility.description = ConvertLineBreaks(returnAbility.description);
		
		return returnAbility;
	}

	// Get dark orb text
	public XMLAbility GetDarkAbilityText(DarkOrb.DarkOrbType Type)
	{
		XMLAbility returnAbility = null;
		XMLAbility[] abilities = gameData.abilities.dark.abilities;

		// The dark orb supplies both the id to match and the number that fills the description.
		DarkOrb darkOrb = GameManager.instance.GetDarkOrb(Type);

		// Find ability by string id
		for(int i = 0; i < abilities.Length; ++i)
		{
			if(abilities[i].id.ToLower() == darkOrb.StringID.ToLower())
			{
				returnAbility = abilities[i];
				break;
			}
		}
		
		// Null safety
		if(returnAbility == null)
		{
			returnAbility = new XMLAbility { name = string.Empty, description = string.Empty };
			Debug.Log("Could not find text for : " + Type.ToString() + " dark orb ability!");
		}

		returnAbility.name = ConvertLineBreaks(returnAbility.name);
		// {0} becomes Value in N0 format, for example 1500 as 1,500 under an English culture.
		// Because the entry is modified in place, the placeholder is filled on the first call.
		returnAbility.description = returnAbility.description.Replace("{0}", darkOrb.Value.ToString("N0"));
		returnAbility.description = ConvertLineBreaks(returnAbility.description);

		return returnAbility;
	}

	// Get text field
	public string GetTextField(string StringID)
	{
		string returnNameField = string.Empty;
		
		// Loop through each field
		XMLField[] fields = gameData.fields.field;
		// The array length is cached in the loop header.
		for (int i = 0, length = fields.Length; i < length; ++i) 
		{                
			// Match string
			if(StringID.ToLower() == fields[i].id.ToLower())
			{
				returnNameField = fields[i].Name;
				break;
			}
		}		
		
		// Debug
		if(returnNameField == string.Empty)
			Debug.Log("Could not find text for : " + StringID);
		
		// Line breaks
		returnNameField = ConvertLineBreaks(returnNameField);
		
		return returnNameField;	
	}
	
	// Line breaks
	public string ConvertLineBreaks(string text)
	{
		// The XML holds the two characters backslash and n. Each such pair is replaced with
		// Environment.NewLine.
		return text.Replace("\\n", Environment.NewLine);
	}
}
