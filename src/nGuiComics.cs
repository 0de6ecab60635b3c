/*
 * Shows one comic page: the page slides in from the left, and the continue button fades in but
 * stays unclickable until Delay seconds have passed. A click or OnSkip then clears ComicsRunning,
 * resets Time.timeScale to 1 and moves on through BralatraNext, Panel or, while a Tutorials object
 * exists, the static GamePanelToShow.
 */
using UnityEngine;
using System.Collections;

public class nGuiComics : MonoBehaviour {
	
	public float Delay = 3f;
	public nGuiTextureAnimation TextureAnimation;
	public UIPanel Panel;
	public UIPanel ThisPanel;
	public BralatraNext BralatraNext;
	public GameObject TapGameObject;
	public static bool ComicsRunning;
	public static UIPanel GamePanelToShow;
	public BoxCollider ButtonCollider;
	
	private void Awake() {
		ButtonCollider.enabled = false;
	}

	private void OnEnable() {
		if (TextureAnimation == null) {
			TextureAnimation = transform.parent.GetComponentInChildren<nGuiTextureAnimation>();
		}
		TextureAnimation.enabled = false;
		// A comic shown again waits for its delay too.
		ButtonCollider.enabled = false;
		if (TapGameObject != null) {
			TapGameObject.SetActive(false);
		}
		TextureAnimation.GetComponent<MeshRenderer>().enabled = true;
		var spriteParams = TextureAnimation.SpriteParamses[0];
		Vector3 pos = TextureAnimation.transform.localPosition;
		pos.x = spriteParams.SpritePos.x;
		pos.y = spriteParams.SpritePos.y;
		// The page starts 500 units left of the first frame's position and the 0.7 s tween brings
		// it back; the animation itself only starts when the tween ends.
		TextureAnimation.transform.localPosition = pos + Vector3.left * 500;
		TextureAnimation.transform.localScale = spriteParams.SpriteSize;
		var tween = TweenPosition.Begin(TextureAnimation.gameObject, 0.7f, pos);
		tween.AddOnFinished(() => TextureAnimation.enabled = true);
		tween.worldSpace = false;
		tween.style = UITweener.Style.Once;
		tween.method = UITweener.Method.Linear;
		var ta = TweenAlpha.Begin(ButtonCollider.gameObject, 0.7f, 0.509804f);
		ta.from = 0f;
		StartCoroutine(DoWork());
	}
	
	private IEnumerator DoWork() {
		// Counts down with NGUI's RealTime.deltaTime, so Delay is measured in real seconds
		// whatever Time.timeScale is; the do-while waits at least one frame even when Delay is 0.
		float t = Delay;
		do {
			t -= RealTime.deltaTime;
			yield return new WaitForEndOfFrame();
		} while (t > 0);
		OnEnd();
	}
	
	private void OnEnd() {
		ButtonCollider.enabled = true;
		if (TapGameObject != null) {
			TapGameObject.SetActive(true);
		}
	}
	
	public void OnClick() {
		DoNext();
	}
	
	private void OnSkip() {
		OnClick();
	}
	
	private void DoNext() {
		ComicsRunning = false;
		Time.timeScale = 1f;
		if (BralatraNext != null) {
			BralatraNext.OnClick();
		} else {
			var tutorial = FindObjectOfType<Tutorials>();
			if (tutorial != null) {
				GamePanelToShow = Panel;
			} else {
				if (Panel != null) {
					Panel.Show();
				}
				GamePanelToShow = null;
			}
		// This panel is hidden here only in the branch without BralatraNext.
		ThisPanel.Hide();
		}
	}
}
