/*
 * Moves one pooled bubble while isFloating is set. The bubble drifts up, eases toward its target
 * beside up and grows toward maxScale, then on passing up it hands itself back to bubbleGenerator
 * and deactivates.
 */
using UnityEngine;

public class BralatraBubbleController : MonoBehaviour
{
    public bool Active
    {
        get
        {
            return gameObject.activeSelf;
        }
        set
        {
            gameObject.SetActive(value);
        }
    }
    public Transform up;
    public bool isFloating = false;

    [HideInInspector]
    public BralatraBubbleGenerator bubbleGenerator;
    public float upPosition;
    public float maxScale;
    
    void Update()
    {
        if (isFloating)
        {
            transform.Translate(new Vector3(0, 0.05f * Time.deltaTime, 0));
            // Lerp by deltaTime closes roughly that fraction of the gap each frame; z is pinned to
            // 0.
            transform.localPosition =
                Vector3.Lerp(transform.localPosition, new Vector3(up.localPosition.x + upPosition, up.localPosition.y, 0), Time.deltaTime);
            transform.localScale =
                Vector3.Lerp(transform.localScale, new Vector3(maxScale, maxScale, 0), Time.deltaTime);
        }

        if (isFloating)
        {
            // The exit test uses world positions, while the target above is in local space.
            if (gameObject.transform.position.y > up.position.y)
            {
                isFloating = false;
                bubbleGenerator.RemoveFloating(this);
                Active = false;
            }
        }
	}
}
