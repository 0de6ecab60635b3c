/*
 * Message panel: shows the static Messages as a scrolling list of toggles and writes each toggle's
 * state back into that array's Result field. Each clone of the template Toggle is named by its
 * index, which OnToggleChange parses to find its message. Label and avatar are filled just before
 * each clone is made, so a clone copies them only as far as they sit under the template. Accept
 * sets JustAccepted and fires UpdtMsgs; Close only hides the panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class nGuiMessages : MonoBehaviour
{
  public struct Message
 	{
		public string Text;
		public nGuiMessageButton.AppRequest.RequestType Sprite;
		public bool Result;
		public string FromId;
	}

  /// <summary>
  /// Shared with nGuiMessageButton, which fills it before opening the panel and reads Result after
  /// an accept.
  /// </summary>
  public static Message[] Messages;
  public static UIPanel LastPanel;
  public static bool JustAccepted;
  private static UIPanel _thisPanel;
  public UIGrid Grid;
  public UIScrollView ScrollView;
  public UIToggle Toggle;
  public UILabel Label;

  public AvatarLoader Sprite;
  private List<UIToggle> _cache = new List<UIToggle>();

  private void Awake()
  {
    _thisPanel = GetComponent<UIPanel>();
  }

  private void OnEnable()
  {
	  JustAccepted = false;
    _thisPanel.alpha = 0f;
    var t = TweenAlpha.Begin(_thisPanel.cachedGameObject, 0.3f, 1f);
    t.from = 0f;
    t.method = UITweener.Method.EaseIn;
    StartCoroutine("enable");
  }

  private System.Collections.IEnumerator enable()
  {
    if (_cache.Count > 0)
    {
      foreach (UIToggle cached in _cache)
        Destroy(cached.gameObject);
      _cache.Clear();
    }

    // Destroy takes effect at the end of the frame, so waiting here lets old clones go before new
    // ones are added.
    yield return new WaitForEndOfFrame();

    if (Messages == null)
      yield break;

    int i = 0;
    // An unchecked template makes every clone start unticked, matching Result's default of false.
    Toggle.value = false;
    NGUITools.SetActive(Toggle.gameObject, true);
    EventDelegate.Add(Toggle.onChange, OnToggleChange);
    foreach (var msg in Messages)
    {
      Label.text = msg.Text;
      if (!string.IsNullOrEmpty(msg.FromId))
        Sprite.LoadAvatar(msg.FromId);
      else
        Sprite.RestoreSighluete();
      var go = (GameObject)Instantiate(Toggle.gameObject);
      go.name = i.ToString();
      i++;
      go.transform.parent = Toggle.transform.parent;
      go.transform.localScale = Vector3.one;
      go.transform.localPosition = Vector3.zero;
      _cache.Add(go.GetComponent<UIToggle>());
    }
    NGUITools.SetActive(Toggle.gameObject, false);

    yield return new WaitForEndOfFrame();
    // Repositions one frame later so the grid sees the newly parented clones.
    Grid.repositionNow = true;
    ScrollView.ResetPosition();
  }


  private void OnToggleChange()
  {

    var id = int.Parse(UIToggle.current.gameObject.name);
    Messages[id].Result = UIToggle.current.value;
  }

  private void Close()
  {
    JustAccepted = false;
    if (LastPanel != null)
      NGUITools.SetActive(LastPanel.gameObject, true);
    NGUITools.SetActive(_thisPanel.gameObject, false);
  }

  private void Accept()
  {
    // Set before UpdtMsgs is invoked, so the listener sees the accept.
    JustAccepted = true;
    if (LastPanel != null)
      NGUITools.SetActive(LastPanel.gameObject, true);
    NGUITools.SetActive(_thisPanel.gameObject, false);
    Messenger.Invoke("UpdtMsgs");
  }

}
