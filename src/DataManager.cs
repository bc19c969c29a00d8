/*
 * Keeps the chosen UI language in a persistent singleton. Load reads the saved name from
 * CryptoPlayerPrefs, falling back to the system language and then English, and finds its index in
 * LanguageDataFiles. LoadLanguage and LoadNextLanguage save a new choice and reload it. A generic
 * helper turns an XML string into an object with XmlSerializer.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class DataManager : MonoBehaviour
{
	[HideInInspector]
	public static bool createdInstance = false;
    
    public LanguageDataFile[] LanguageDataFiles;
    
    [HideInInspector]
    public int LanguageIndex;
    public string CurrentLanguage = "English";

	// Singleton Setup Start--------------------------------------------------------------------
	public static DataManager instance = null;
	
	/// <summary>
	/// Unlike the other managers, this checks instance rather than createdInstance; a second copy
	/// removes its GameObject.
	/// </summary>
	public virtual void Awake()
	{
		if(instance == null)
		{
			instance = this;
			createdInstance = true;
			DontDestroyOnLoad(this);
            Load();
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
    
    public virtual void Load()
    {
        CurrentLanguage = CryptoPlayerPrefs.GetString("Language", Application.systemLanguage.ToString());

        if(CurrentLanguage.Length == 0)
        {
            CurrentLanguage = "English";
        }
        // A name not found in LanguageDataFiles resolves to index 0.
        LanguageIndex = GetIndexBasedOnName(CurrentLanguage);
    }
    
	public virtual void LoadLanguage(string name)
	{
        if(name.Length > 0)
        {
            CurrentLanguage = name;
            CryptoPlayerPrefs.SetString("Language", name);        
            LanguageIndex = GetIndexBasedOnName(name);
            Load();
        }
	}
    
	public virtual void LoadNextLanguage()
	{
        LanguageIndex++;
        // Wraps past the last file to the first: with 3 files, index 2 becomes 3 and then 0.
        LanguageIndex = (LanguageIndex >= LanguageDataFiles.Length) ? 0 : LanguageIndex;
        LoadLanguage(GetLanguageBasedOnIndex(LanguageIndex).Name);
	}
    
	/// <summary>
	/// Returns the match found ignoring case; with no match, it returns the last file flagged
	/// DefaultLanguage, or null if none is flagged.
	/// </summary>
	public virtual LanguageDataFile GetLanguageBasedOnName(string name)
	{
        LanguageDataFile currentLanguage = null;
        LanguageDataFile defaultLanguage = null;
		for(int i = 0; i < LanguageDataFiles.Length; i++)
		{
			if(LanguageDataFiles[i].Name.ToLower() == name.ToLower())
			{
                currentLanguage = LanguageDataFiles[i];
                break;
			}
            
            if(LanguageDataFiles[i].DefaultLanguage)
            {
                defaultLanguage = LanguageDataFiles[i];
            }
		}
        
		return (currentLanguage != null) ? currentLanguage : defaultLanguage;
	}
    
	public virtual LanguageDataFile GetLanguageBasedOnIndex(int index)
	{
        return LanguageDataFiles[index];
	}
    
    public virtual int GetIndexBasedOnName(string name)
    {
        int index = 0;
		for(int i = 0; i < LanguageDataFiles.Length; i++)
		{
			if(LanguageDataFiles[i].Name.ToLower() == name.ToLower())
			{
                index = i;
                break;
			}
		}
        
		return index;
    }
    
    public virtual T DeserializeXML<T>(string xml)
    {
        T data = default(T);

        XmlSerializer serializer = new XmlSerializer(typeof(T));

        XmlReaderSettings settings = new XmlReaderSettings();
        // A null XmlResolver keeps the reader from fetching external DTDs or entities. Parse
        // errors propagate after the reader is disposed.
        settings.XmlResolver = null;

        TextReader reader = new StringReader(xml);
        try
        {
            data = (T)serializer.Deserialize(XmlReader.Create(reader, settings));
        }
        finally
        {
            if (reader != null) reader.Dispose();
        }
        
        return data;
    }
}
