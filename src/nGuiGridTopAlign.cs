/*
 * Five frames after enable, sets the grid's local y to half the clip height minus half a cell
 * height (a clip 400 high with 100-high cells gives 150), then calls PrePlay.OnDragFinished.
 */
using UnityEngine;
using System.Collections;

public class nGuiGridTopAlign : MonoBehaviour {
	
	public UIGrid Grid;
	public UIPanel ScrollView;
	public nGuiPrePlay PrePlay;
	
	private void OnEnable() {
		StartCoroutine(Do());
	}
	
	private IEnumerator Do() {
		int n = 5;
		do {
			yield return new WaitForEndOfFrame();
		} while (--n > 0);
		
		var clip = ScrollView.baseClipRegion;
		var gridHalfCellSize = Grid.cellHeight * 0.5f;
		
		var clipY = clip.w * 0.5f;
		float offset1 = 0;
		
		Grid.transform.localPosition = new Vector3(Grid.transform.localPosition.x, clipY - gridHalfCellSize - offset1);
		PrePlay.OnDragFinished();
	}
}
