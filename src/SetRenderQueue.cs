using UnityEngine;

/// <summary>
/// Assigns a manual render queue on the specified renderer, allowing for strict draw order.
/// </summary>

public class SetRenderQueue : MonoBehaviour
{
	/// <summary>
	/// Render queue used by the widget.
	/// </summary>

	public int renderQueue = 3000;

	Material mMat;

	void Start ()
	{
		Renderer ren = renderer;
		if (ren == null)
		{
			ParticleSystem ps = GetComponent<ParticleSystem>();
			if (ps != null) ren = ps.renderer;
		}

		if (ren != null)
		{
			// A copy of the shared material is made so that changing its queue leaves other
			// renderers untouched; OnDestroy frees the copy.
			mMat = new Material(ren.sharedMaterial);
			mMat.renderQueue = renderQueue;
			ren.material = mMat;
		}
	}

	void OnDestroy ()
	{
		if (mMat != null) Destroy(mMat);
	}
}
