/*
 * Term content kinds and spreadsheet update modes for the localization namespace.
 */
using UnityEngine;


namespace I2.Loc
{
	public enum eTermType 	{ Text, Font, Texture, AudioClip, GameObject, UIAtlas, UIFont, Object };
	public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms };
}
