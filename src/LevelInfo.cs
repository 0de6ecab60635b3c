/*
 * Stores the level list and builds lookup tables from it. Init must run after LevelInfos is filled
 * and before any query, because the query methods read only the dictionaries. A level can be found
 * by scene name or by chapter and level, and the per-chapter counts come from the same pass.
 */
using UnityEngine;
using System.Collections.Generic;
using Vellatix;

public class LevelInfo : ScriptableObject
{
	[System.Serializable]
	public class LevelData
	{
		public string Guid;
		public string Name;
		public string Path;

		public int Chapter;
		public int Level;

		public string ExportName
		{
			get { return string.Format("({0}:{1}) \"{2}\"", Chapter, Level, Name); }
		}

		public override string ToString()
		{
			return Name + " (" + Path + ")";
		}
	}

	public List<LevelData> LevelInfos = new List<LevelData>();

	Dictionary<int, int> _levelLookUp = new Dictionary<int, int>();
	Dictionary<string, int> _levelLookUp2 = new Dictionary<string, int>();
	Dictionary<int, int> _levelsPerChapter = new Dictionary<int, int>();

	public void Init()
	{
		// The chapter-level key is Chapter*100+Level, so chapter 3 level 7 gives 307. The key is
		// unique only while Level stays between 0 and 99. Dictionary.Add throws on a duplicate key
		// or a duplicate Name.
		_levelLookUp = new Dictionary<int, int>(LevelInfos.Count);
		_levelLookUp2 = new Dictionary<string, int>(LevelInfos.Count);
		// The counts are cleared and the other two tables are rebuilt, so calling Init again
		// recounts instead of adding to the old counts.
		_levelsPerChapter.Clear();
		for (int i = 0; i < LevelInfos.Count; i++)
		{
			_levelLookUp.Add(LevelInfos[i].Chapter * 100 + LevelInfos[i].Level, i);
			_levelLookUp2.Add(LevelInfos[i].Name, i);
			if (!_levelsPerChapter.ContainsKey(LevelInfos[i].Chapter))
				_levelsPerChapter.Add(LevelInfos[i].Chapter, 0);
			++_levelsPerChapter[LevelInfos[i].Chapter];
		}
	}

	public void GetSceneParams(string sceneName, out int ch)
	{
		int lvl;
		GetSceneParams(sceneName, out ch, out lvl);
	}
	/// <summary>
	/// Throws UnityException for a name that Init did not register. The one-out overload above
	/// discards the level number.
	/// </summary>
	public void GetSceneParams(string sceneName, out int ch, out int lvl)
	{
		if (!_levelLookUp2.ContainsKey(sceneName))
			throw new UnityException(string.Format(
				"Can not load level \"{0}\". Check that it added and enabled at BuildSettings window.", sceneName));

		LevelData lfLevelData = LevelInfos[_levelLookUp2[sceneName]];
		ch = lfLevelData.Chapter;
		lvl = lfLevelData.Level;
	}

	public bool SceneExists(string sceneName)
	{
		return _levelLookUp2.ContainsKey(sceneName);
	}

	public string GetSceneName(int chapter, int level)
	{
		if (!_levelLookUp.ContainsKey(chapter * 100 + level))
			throw new UnityException(string.Format(
				"Can not load level ({0}:{1}). Check that it added and enabled at BuildSettings window.", chapter, level));

		return LevelInfos[_levelLookUp[chapter * 100 + level]].Name;
	}

	/// <summary>
	/// The last level is the last entry in LevelInfos, not the highest chapter and level. An
	/// unknown name throws KeyNotFoundException.
	/// </summary>
	public bool IsLastLevel(string sceneName)
	{
		// index is zero based!
		return _levelLookUp2[sceneName] == (LevelInfos.Count - 1);
	}

	/// <summary>
	/// Throws KeyNotFoundException for a chapter that has no levels. TotalChapters counts distinct
	/// chapter numbers, not the largest one.
	/// </summary>
	public int LevelsAt(int chapter)
	{
		return _levelsPerChapter[chapter];
	}

	public int TotalChapters { get { return _levelsPerChapter.Count; } }
}
