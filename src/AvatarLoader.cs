/*
 * Shows a user's avatar on the attached UITexture. It takes the image from the BralatraFacebook
 * friend cache when it is there, and otherwise shows the silhouette while Facebook fetches the
 * image.
 */
using UnityEngine;

public class AvatarLoader : MonoBehaviour {
    public Texture2D Siluet;

    private UITexture _texture;
    /// <summary>
    /// Holds the id last passed to LoadAvatar. OnDisable clears it, so the next LoadAvatar reloads
    /// even for the same id.
    /// </summary>
    private string _uid;
	
	void Awake () {
        _texture = GetComponent<UITexture>();
	}

    void OnDisable()
    {
        _uid = null;
    }

	public void LoadMyAvatar()
	{
        if (_texture == null) {
            _texture = GetComponent<UITexture>();
        }
		_texture.mainTexture = BralatraFacebook.Avatar; 
	}

    public void LoadAvatar (string Id)
    {
        // A second call with the same id returns early, so the same fetch is not started twice.
        var repeat = string.IsNullOrEmpty(_uid) || _uid != Id;

        _uid = Id;

        if (!repeat)
            return;

        if (BralatraFacebook.Friends != null && BralatraFacebook.Friends.ContainsKey(Id) && BralatraFacebook.Friends[Id].Avatar != null)
        {
			//кешированный запрос
            _texture.mainTexture = BralatraFacebook.Friends[Id].Avatar;
        }
        else
        {
			//серверный запрос
            RestoreSighluete();
			// A late reply is dropped once another user's avatar was asked for.
			Facebook.instance.fetchProfileImageForUserId(Id, t => { if (_uid == null || _uid == Id) CompletionHandler(t); });
		}
	}

    private void CompletionHandler(Texture2D texture2D)
    {
        // Replies that arrive while the object is inactive are ignored.
        if (!gameObject.activeInHierarchy)
            return;

		if (texture2D == null)
			return;

        _texture.mainTexture = texture2D;
    }

    public void RestoreSighluete ()
    {
        if (Siluet != null)
        {
            _texture.mainTexture = Siluet;
        }
    }
}
