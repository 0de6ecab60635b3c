/*
 * Plays a flip-book animation on a MeshRenderer. Textures named in SpriteNames are loaded from
 * Resources, grouped by name prefix and sorted, then swapped into the shared material at FPS
 * frames per second using RealTime. A frame count that keeps running across loops triggers tip
 * messages, which fade in and out on Label, and scale and position changes from SpriteParamses.
 * When play stops, AnimationFinished fires, and outside tutorial mode Target gets a click three
 * seconds later. OnDisable drops the textures, and Update reloads them when it next runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Vellatix;


public class nGuiTextureAnimation : MonoBehaviour
{
	//	Serialized members
	public int FPS = 30;										//	sprite frame per second
	public bool Loop = true;
	/// <summary>
	/// Once the continuous frame count reaches this value, play stops at the next pass over the
	/// last frame.
	/// </summary>
	public int EndAfter = 100;
	public bool IsTutorial;

	/// <summary>
	/// Frame index that the sequence jumps back to after its last frame.
	/// </summary>
	public int LoopFromFrame;
	public UILabel Label;
	public UIWidget Balloon;

	[Serializable] public class Tip
	{
		public string Message;
		public int ShowAtFrame;
	}
	public Tip[] Tips;

	[Serializable] public class SpriteParams
	{
		public int ChangeAtFrame;
		public Vector2 SpriteSize;
		public Vector2 SpritePos;
	}
	public SpriteParams[] SpriteParamses;

	public GameObject Target;

	bool mActive = true;

/// <summary>
/// Occurs when animation with Loop = false reaches its end.
/// </summary>
public event Action	AnimationFinished;
public event Action	BaseAnimationFinished;
//	sprite renderer
	MeshRenderer	_sprite;
	Transform		_transform;
public	string[]		SpriteNames;
public	Texture2D[]	mSpriteNames;	//	sprites to animate
float		mDelta;			//	time passed since last frame update
int			mIndex;			//	current frame index
/// <summary>
/// Counts every frame step since start and is never reset by looping. Tips and sprite params are
/// matched against this count.
/// </summary>
int			_indexContinuous;
		int			_tipIdx;
		int			_paramsIdx;
/// <summary>
/// Set when a tip fade-out starts, so that OnTipSwitch acts only once per tip.
/// </summary>
bool		_awaitingCallback;


	/// <summary>
	/// Total number of frames that can be animated.
	/// </summary>

	public int frames { get { return mSpriteNames.Length; } }

	/// <summary>
	/// Looping is good for animated backgrounds.
	/// </summary>

	public bool loop { get { return Loop; } set { Loop = value; } }

	/// <summary>
	/// Is the animation still playing?
	/// </summary>

	public bool isPlaying { get { return mActive; } }

void Awake()
{
	_sprite = GetComponent<MeshRenderer>();
	_transform = transform;
	if (!IsTutorial)
	{
		Balloon.alpha = 0;
		Label.alpha = 0;
	}
}

	void Start()
	{
		//Load sprites from resources
		mSpriteNames = new Texture2D[SpriteNames.Length];
		for (int i=0; i<SpriteNames.Length; i++)
		{
			mSpriteNames[i] = Resources.Load<Texture2D>(SpriteNames[i]);
		}

		//sort mapping list in frame sequence order
		List<Texture2D> slist = new List<Texture2D>(mSpriteNames.Length);
		// The grouping key is the name up to its last '-' or '_', so "run_02" belongs to "run".
		// Each group is sorted ordinally, so frame numbers need the same digit count: "run_10"
		// sorts before "run_2". A name with neither character makes Substring throw.
		string[] anims = mSpriteNames.Select(d => d.name.Substring(0, d.name.LastIndexOfAny(new[]{'-', '_'}))).Distinct(d => d).ToArray();
		for (int i=0; i<anims.Length; i++)
		{
			var temp = mSpriteNames.Where(d => anims[i] == d.name.Substring(0, d.name.LastIndexOfAny(new[]{'-', '_'}))).ToList();
			temp.Sort(delegate (Texture2D d, Texture2D d2){return string.Compare(d.name, d2.name, StringComparison.Ordinal);});
			slist.AddRange(temp);
		}
		mSpriteNames = slist.ToArray();

		//first frame
		_sprite.sharedMaterial.mainTexture = mSpriteNames[0];
		slist.Clear();
		slist = null;

		if (!IsTutorial)
			Label.text = I2.Loc.LocalizationManager.GetTermTranslation(Tips[_tipIdx].Message);

		// Starts from entry 0, so SpriteParamses, and Tips outside tutorial mode, need at least
		// one entry.
		_transform.localScale = SpriteParamses[_paramsIdx].SpriteSize;
		_transform.localPosition = SpriteParamses[_paramsIdx].SpritePos;

		if (!IsTutorial)
		{
			// DoDelay turns the renderer on only after 0.1 seconds of real time.
			StartCoroutine(DoDelay());

			Balloon.alpha = 1f;
			TweenAlpha.Begin(Label.cachedGameObject, 0.5f, 1f);
		}
	}

	void OnDisable()
	{
		for (int i=0; i<mSpriteNames.Length; i++)
		{
			mSpriteNames[i] = null;
		}
		mSpriteNames = null;
		print("A");
		GC.Collect();

		print("B");
		Resources.UnloadUnusedAssets();

		print("C");
	}

	System.Collections.IEnumerator DoDelay()
	{
		float delay = 0.1f;
		// The do-while waits at least one frame before it tests the delay.
		do
		{
			delay -= RealTime.deltaTime;
			yield return new WaitForEndOfFrame();
		} while (delay > 0);

		_sprite.enabled = true;
	}

	void Update()
	{
		// Start runs only once, so textures that OnDisable dropped are loaded again here.
		if (mSpriteNames == null) Start();
		// Frames advance only when there are two or more textures, FPS is positive and the game is
		// in play mode.
		if (mActive && mSpriteNames.Length > 1 && Application.isPlaying && FPS > 0f)
		{
			mDelta += RealTime.deltaTime;
			float rate;
			rate = 1f / FPS;
			// At most one frame advances per Update, and the leftover time carries over. At FPS 30
			// the rate is 0.0333, so an mDelta of 0.05 steps once and keeps 0.0167.
			if (rate < mDelta)
			{
				mDelta = (rate > 0f) ? mDelta - rate : 0f;
				++_indexContinuous;
				if (++mIndex >= mSpriteNames.Length)
				{
					// Fires only on the first wrap, while the continuous count still equals the
					// index because no loop has happened yet.
					if (BaseAnimationFinished != null && _indexContinuous == mIndex) BaseAnimationFinished();
					mIndex = LoopFromFrame;
					// Play continues only while looping is on, the count is below EndAfter and
					// LoopFromFrame is a valid index. With 20 frames, LoopFromFrame 5 and EndAfter
					// 100, the wraps come at counts 20, 35, ..., 95 and 110, so play stops at 110.
					mActive = _indexContinuous < EndAfter && mIndex < mSpriteNames.Length && loop;
					// When play stops, the texture is not switched back to LoopFromFrame, so the
					// last frame stays on screen.
					if (!mActive)
						StartCoroutine(Wait());
				}

				if (mActive)
				{
					_sprite.sharedMaterial.mainTexture = mSpriteNames[mIndex];
					// Only the next tip is checked, so tips must be in rising ShowAtFrame order
					// and each value must match the count exactly. The label fades out, and
					// OnTipSwitch then swaps the text and fades it back in.
					if (Tips.Length > (_tipIdx + 1) && Tips[_tipIdx + 1].ShowAtFrame == _indexContinuous
						&& !IsTutorial)
					{
						++_tipIdx;
						_awaitingCallback = true;
						TweenAlpha tween = TweenAlpha.Begin(Label.cachedGameObject, 0.35f, 0);
						EventDelegate.Set(tween.onFinished, OnTipSwitch);
						tween.from = 1;
					}
					// The same one-step-ahead check applies to SpriteParamses, and a matching
					// entry replaces scale and position at once.
					if (SpriteParamses.Length > (_paramsIdx + 1) && SpriteParamses[_paramsIdx + 1].ChangeAtFrame == _indexContinuous)
					{
						++_paramsIdx;
						_transform.localScale = SpriteParamses[_paramsIdx].SpriteSize;
						_transform.localPosition = SpriteParamses[_paramsIdx].SpritePos;
					}
				}
			}
		}
	}

	System.Collections.IEnumerator Wait()
	{
		// AnimationFinished fires at once, while the click to Target waits 3 seconds of scaled
		// time.
		if (AnimationFinished != null)
			AnimationFinished();

		if (IsTutorial)
			yield break;

		yield return new WaitForSeconds(3f);
		Target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	public void OnTipSwitch()
	{
		// TweenAlpha.Begin on the same label can reuse the tween whose onFinished still calls this
		// method. The flag stops the fade-in's finish from swapping the text a second time.
		if (!_awaitingCallback) return;
		_awaitingCallback = false;

		Label.text = I2.Loc.LocalizationManager.GetTermTranslation(Tips[_tipIdx].Message);

		TweenAlpha tween = TweenAlpha.Begin(Label.cachedGameObject, 0.35f, 1);
		tween.from = 0;
	}
}
