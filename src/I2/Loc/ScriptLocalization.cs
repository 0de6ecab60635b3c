/*
 * Exposes localization terms as static string properties; each read calls Get again with a fixed
 * term key, and nothing is cached here, so every access repeats the lookup in LocalizationManager.
 */
using UnityEngine;

namespace I2.Loc
{
public static class ScriptLocalization
{
	/// <summary>
	/// Forwards the term key unchanged to LocalizationManager.GetTermTranslation, so what comes
	/// back for an unknown or null term is decided there.
	/// </summary>
	public static string Get (string Term ) { return LocalizationManager.GetTermTranslation(Term); }

	/// <summary>
	/// Only the quoted string reaches Get; the property name is just the C# accessor, so editing
	/// the string changes which term is looked up.
	/// </summary>
	public static string code_bonus_freeze { get { return Get ("code_bonus_freeze"); } }
	public static string code_bonus_speedup { get { return Get ("code_bonus_speedup"); } }
	public static string code_bonus_path { get { return Get ("code_bonus_path"); } }
	public static string code_bonus_freeze_desc { get { return Get ("code_bonus_freeze_desc"); } }
	public static string code_bonus_path_desc { get { return Get ("code_bonus_path_desc"); } }
	public static string code_bonus_speedup_desc { get { return Get ("code_bonus_speedup_desc"); } }
	public static string code_bonus_ticket { get { return Get ("code_bonus_ticket"); } }
	public static string code_bonus_ticket_desc { get { return Get ("code_bonus_ticket_desc"); } }
	public static string code_preplay_title { get { return Get ("code_preplay_title"); } }
	public static string code_staytuned { get { return Get ("code_staytuned"); } }
	public static string code_msg_bulb_get { get { return Get ("code_msg_bulb_get"); } }
	public static string code_msg_ticket { get { return Get ("code_msg_ticket"); } }
	public static string code_msg_ticket_ask { get { return Get ("code_msg_ticket_ask"); } }
	public static string code_msg_bulb_ask { get { return Get ("code_msg_bulb_ask"); } }
	public static string code_quest_title { get { return Get ("code_quest_title"); } }
	public static string code_input_acc { get { return Get ("code_input_acc"); } }
	public static string code_input_joy { get { return Get ("code_input_joy"); } }
	public static string code_notify_attempts { get { return Get ("code_notify_attempts"); } }
	public static string code_notify_week { get { return Get ("code_notify_week"); } }
	/// <summary>
	/// These two keys use dots where the property names use underscores, so searching the term
	/// table by property name will not find them.
	/// </summary>
	public static string code_soc_fb { get { return Get ("code.soc.fb"); } }
	public static string code_soc_tw { get { return Get ("code.soc.tw"); } }
	public static string code_notify_lotery { get { return Get ("code_notify_lotery"); } }
}
}
