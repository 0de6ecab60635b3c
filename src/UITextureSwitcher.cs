using UnityEngine;

[ExecuteInEditMode]
public class UITextureSwitcher : MonoBehaviour {
	
	public string PathAndName;
	public string HdSuffix;
	public string SdSuffix;
	private UITexture _uiTexture;
	
	private void Awake() {
		_uiTexture = GetComponent<UITexture>();
	}
	
	private void OnEnable() {
	
#if UNITY_EDITOR
		if (!Application.isPlaying) {
			return;
		}
#endif
		
		Load();
	}

	private void OnDisable() {
#if UNITY_EDITOR
		if (!Application.isPlaying) {
			return;
		}
#endif
	
		Unload();
	}
	
	private void Load() {
		_uiTexture.mainTexture = Resources.Load<Texture2D>(string.Format("{0}{1}", PathAndName, NguiLoading.IsOldDevice() ? SdSuffix : HdSuffix));
	}
	
	private void Unload() {
		Resources.UnloadAsset(_uiTexture.mainTexture);
		_uiTexture.mainTexture = null;
	}
}
