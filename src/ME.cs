/// <summary>
/// Message name strings collected as constants and passed to Messenger.Invoke, as in the chapter
/// unlock's ME.UpdateMap. Several field names differ from their string values, e.g. UpdateMap is
/// "UpdtMap". The string, not the field name, is what the message carries.
/// </summary>
public static class ME
{
	public const string CheckChapterComplete = "CheckChapter";
	public const string ChselArrows = "ChapterSelector";
	public const string Move = "Move";
	public const string Undo = "Undo";
	public const string IncrementUndo = "IncrUndo";
	public const string StepDone = "StepDone";
	public const string Pause = "Pause";
	public const string Resume = "Resume";
	public const string LoadComplete = "LoadComplete";
	public const string LampAdded = "LampsAdded";
	public const string Music = "Music";
	public const string Win = "Win";
	public const string UpdateTimeActivator = "UpdateTA";
	public const string UpdateBonuses = "UpdtBonus";
	public const string UpdateMessages = "UpdtMsgs";
	public const string UpdateMap = "UpdtMap";

    public const string BonusLaunchPath = "LaunchPathBonus";
    public const string BonusLaunchSpeedup = "LaunchSpeedupBonus";
    public const string BonusLaunchFreeze = "LaunchFreezeBonus";
}
