/*
 * Serializable record pairing a name, an interface XML text asset and a default flag.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LanguageDataFile
{
	public	string		Name = string.Empty;
	public	TextAsset	InterfaceXMLFile;
	public	bool		DefaultLanguage;
}
