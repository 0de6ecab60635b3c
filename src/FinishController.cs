/*
 * Runs the level-finish screen. On enable it ends the level timing event, resets the stars,
 * particles and labels, and starts Score. Score computes the total and stores it in TotalScore,
 * then saves the level's best score and star count. It may also unlock a chapter achievement and
 * report the score online. It then animates the stars while ScoreCounter counts the label up in
 * parallel, and picks a splash title by the total's share of MaxScore.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class FinishController : MonoBehaviour
{
	public static int TotalScore { get; private set; }

	public UISprite Star1;
	public UISprite Star2;
	public UISprite Star3;

	public UISprite Bear1;
	public UISprite Bear2;
	public UISprite Bear3;

	public UISprite NewHS;

	public ParticleSystem ParticlesStar1;
	public ParticleSystem ParticlesStar2;
	public ParticleSystem ParticlesStar3;

	public UILabel WinSplashes;

	public UILabel ScoreLabel;

	public AudioSource AudioStars;
	public AudioSource AudioHiScore;

	void OnEnable()
	{
		var par = new Dictionary<string, string>
		{
			{ "Level", Application.loadedLevelName },
			{ "Mode", "Finish" }
		};


		FlurryAndroid.endTimedEvent("Level time", par);


		print("FinishController.OnEnable()");

		Star1.spriteName = "star_off";
		Star2.spriteName = "star_off";
		Star3.spriteName = "star_off";
		NewHS.alpha = 0;

		// Clear removes particles left over from an earlier showing, so a reused panel starts
		// empty.
		ParticlesStar1.Stop(); ParticlesStar1.Clear();
		ParticlesStar2.Stop(); ParticlesStar2.Clear();
		ParticlesStar3.Stop(); ParticlesStar3.Clear();

		WinSplashes.alpha = 0;

		Star1.alpha = 1;
		Star2.alpha = 1;
		Star3.alpha = 1;
		ScoreLabel.alpha = 1;

		// Started by name, so it runs up to its first yield right away and can be stopped by that
		// same name.
		StartCoroutine("Score");
	}

	void OnDisable()
	{
		WinSplashes.alpha = 0;
	}

	IEnumerator Score()
	{
		int total = 0;
		bool nHs = false;

		if (!BralatraGameManager.IsRunner)
		{
			total = (int)BralatraRoot.Instance.CurrentScore;
		}
		else
		{
			// Runner mode adds 3000 per Score point to RunnerTime/LevelTime times 1000, for
			// example Score 2 with RunnerTime 60 and LevelTime 60 gives 6000 + 1000 = 7000.
			total =
				(int)
				(BralatraGameManager.Instance.Score * 3000 + BralatraRoot.Instance.RunnerTime / BralatraInputManager.Instance.LevelTime * 1000);
		}

		TotalScore = total;

		var stars = StarsTotal(total);

		SafeNS safe = new SafeNS("BRALATRA_Obj2");

		// Stored values are loaded before the reads below and saved once after both writes.
		SafeNS.Load();

		int ch, lvl;
		BralatraSwithPanelOnLoad.Instance.LevelInfo.GetSceneParams(Application.loadedLevelName, out ch, out lvl);

		bool done;
		var oldHs = safe.Get<double>(string.Format("lvl_{0}-{1}_hs", ch, lvl), out done);
		// A first clear, with no stored value, records the score without flagging a new high
		// score; only beating an existing value sets nHs.
		if (!done || oldHs < total)
		{
			safe.Set(string.Format("lvl_{0}-{1}_hs", ch, lvl), total);
			if (done) nHs = true;
		}

		// The best star count is kept the same way, with oldHs reused to hold the stored star
		// count.
		oldHs = safe.Get<double>(string.Format("lvl_{0}-{1}_stars", ch, lvl), out done);
		if (!done || oldHs < stars)
		{
			safe.Set(string.Format("lvl_{0}-{1}_stars", ch, lvl), stars);
		}

		SafeNS.Save();

		// The chapter achievement unlocks once every level in the chapter holds three stars;
		// chapters other than 1 to 3 match no case.
		if (StarsProgress.GetStarsForChapter(ch) == 3 * BralatraSwithPanelOnLoad.Instance.LevelInfo.LevelsAt(ch))
		{
			switch (ch)
			{
				case 1:
					PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_CHAPTER_1", true);
					break;
				case 2:
					PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_CHAPTER_2", true);
					break;
				case 3:
					PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_CHAPTER_3", true);
					break;
			}
		}

		// The score is reported only for a logged-in Facebook user with an id, and the callback
		// just logs the result.
		if (BralatraFacebook.LoggedIn && !string.IsNullOrEmpty(BralatraFacebook.Id))
		{
			Server.ScoreReport(BralatraFacebook.Id, BralatraFacebook.Name, ch, lvl, total, b => { print("Score posted: " + b); });
		}

		ScoreLabel.alpha = 0;

		Star1.alpha = 0;
		Star2.alpha = 0;
		Star3.alpha = 0;

		Bear1.alpha = 0;
		Bear2.alpha = 0;
		Bear3.alpha = 0;

		StartCoroutine(ScoreCounter(total));

		// The counter coroutine above runs alongside this sequence. Each earned star fades and
		// scales in over 0.35s, then after 0.5s gets its particles and sound, so the stars appear
		// one after another.
		if (stars >= 1)
		{
			Star1.spriteName = "Win_Star";
			TweenAlpha.Begin(Star1.cachedGameObject, 0.35f, 1f);
			TweenScale.Begin(Star1.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
			yield return new WaitForSeconds(0.5f);
			ParticlesStar1.Play();
			AudioStars.Play();
		}

		if (stars >= 2)
		{
			Star2.spriteName = "Win_Star";
			TweenAlpha.Begin(Star2.cachedGameObject, 0.35f, 1f);
			TweenScale.Begin(Star2.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
			yield return new WaitForSeconds(0.5f);
			ParticlesStar2.Play();
			AudioStars.Play();
		}

		if (stars >= 3)
		{
			Star3.spriteName = "Win_Star";
			TweenAlpha.Begin(Star3.cachedGameObject, 0.35f, 1f);
			TweenScale.Begin(Star3.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
			yield return new WaitForSeconds(0.5f);
			ParticlesStar3.Play();
			AudioStars.Play();
		}

		var maxScore = BralatraRoot.Instance.MaxScore;
		print(string.Format("Completion percentage: {0:0.0}%", (float)total/maxScore*100));

		int splashIdx = 0;

		// The index is 0 below 50% of MaxScore, 1 from 50 to 90%, 2 from 90 to 95%, and 3 from 95%
		// up; for example MaxScore 10000 with total 9200 gives term win_title_2.
		if (total < maxScore*0.5f)
		{
			splashIdx = 0;
		}
		else if (total >= maxScore*0.5f && total < maxScore*0.9f)
		{
			splashIdx = 1;
		}
		else if (total >= maxScore*0.9f && total < maxScore*0.95f)
		{
			splashIdx = 2;
		}
		else if (total >= maxScore*0.95f)
		{
			splashIdx = 3;
		}

		WinSplashes.text = I2.Loc.LocalizationManager.GetTermTranslation(string.Format("win_title_{0}", splashIdx));

		TweenAlpha.Begin(WinSplashes.cachedGameObject, 0.5f, 1f);
		TweenScale.Begin(WinSplashes.cachedGameObject, 0.5f, Vector3.one).from = Vector3.zero;

		// The badge appears only when a stored best was beaten.
		if (nHs)
		{
			TweenAlpha.Begin(NewHS.cachedGameObject, 0.35f, 1f);
			TweenScale.Begin(NewHS.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
			yield return new WaitForSeconds(0.3f);
			AudioHiScore.Play();
		}

		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Counts the label from 0 to count. Each frame loop stops short of its target, so the last
	/// line sets the exact value.
	/// </summary>
	IEnumerator ScoreCounter(int count)
	{
		ScoreLabel.text = "0";
		ScoreLabel.cachedTransform.localPosition = new Vector3(BralatraGameManager.IsRunner ? 100 : 0, -42);
		ScoreLabel.alpha = 1;

		if (!BralatraGameManager.IsRunner)
		{
			for (float time = 0; time < 1.5f; time += Time.deltaTime )
			{
				ScoreLabel.text = ((time/1.5f)*count).ToString("0");
				yield return new WaitForEndOfFrame();
			}
		}
		else
		{
			// Runner mode shows one bear per Score point, up to three, each counting another 3000
			// over 0.5s with 0.2s pauses between them, then counts from Score*3000 to count.
			if (BralatraGameManager.Instance.Score >= 1)
			{
				Bear1.alpha = 1;
				TweenScale.Begin(Bear1.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
				for (float time = 0; time < 0.5f; time += Time.deltaTime)
				{
					ScoreLabel.text = ((time/0.5f)*3000).ToString("0");
					yield return new WaitForEndOfFrame();
				}
			}
				
			yield return new WaitForSeconds(0.2f);

			if (BralatraGameManager.Instance.Score >= 2)
			{
				Bear2.alpha = 1;
				TweenScale.Begin(Bear2.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
				for (float time = 0; time < 0.5f; time += Time.deltaTime)
				{
					ScoreLabel.text = ((time / 0.5f) * 3000 + 3000).ToString("0");
					yield return new WaitForEndOfFrame();
				}
			}

			yield return new WaitForSeconds(0.2f);

			if (BralatraGameManager.Instance.Score >= 3)
			{
				Bear3.alpha = 1;
				TweenScale.Begin(Bear3.cachedGameObject, 0.35f, Vector3.one).from = Vector3.zero;
				for (float time = 0; time < 0.5f; time += Time.deltaTime)
				{
					ScoreLabel.text = ((time / 0.5f) * 3000 + 6000).ToString("0");
					yield return new WaitForEndOfFrame();
				}
			}

			yield return new WaitForSeconds(0.2f);

			int offset = BralatraGameManager.Instance.Score*3000;
			for (float time = 0; time < 0.5f; time += Time.deltaTime)
			{
				ScoreLabel.text = ((time / 0.5f) * (count - offset) + offset).ToString("0");
				yield return new WaitForEndOfFrame();
			}
		}

		ScoreLabel.text = count.ToString(CultureInfo.InvariantCulture);
	}

	private void Stars(int stars)
	{
		if (stars == 1)
		{
			Star1.spriteName = "Win_Star";
			ParticlesStar1.Play();

			AudioStars.Play();
		}

		if (stars == 2)
		{
			Star2.spriteName = "Win_Star";
			ParticlesStar2.Play();

			AudioStars.Play();
		}

		if (stars == 3)
		{
			Star3.spriteName = "Win_Star";
			ParticlesStar3.Play();

			AudioStars.Play();
		}
	}

	/// <summary>
	/// Each later check overwrites the earlier one, so the last passing threshold wins; with Star3,
	/// Star2 and Star1 times MaxScore at 3000, 6000 and 9000, a total of 7000 gives 2, and a total
	/// below 3000 gives 0.
	/// </summary>
	private int StarsTotal(float total)
	{
		var star = 0;

		if (total >= BralatraRoot.Instance.Star3 * BralatraRoot.Instance.MaxScore)
		{
			star = 1;
		}

		if (total >= BralatraRoot.Instance.Star2 * BralatraRoot.Instance.MaxScore)
		{
			star = 2;
		}

		if (total >= BralatraRoot.Instance.Star1 * BralatraRoot.Instance.MaxScore)
		{
			star = 3;
		}

		return star;
	}
}
