/*
 * Keeps a pool of bubbles on a stack and releases one at a random interval. Awake fills the pool,
 * and the BubbleGenerate coroutine pops, randomises and activates a bubble. Each bubble calls
 * RemoveFloating when it reaches up, which parks it and pushes it back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BralatraBubbleGenerator : MonoBehaviour
{
    public Transform down;
    public Transform up;
    public GameObject bubble;
    public float rangeDown;
    public float rangeUp;
    public int numberBubble;
    public float intervalMin;
    public float intervalMax;
    public float startScale;
    public float minScale;
    public float maxScale;
    public Stack<BralatraBubbleController> Stack = new Stack<BralatraBubbleController>();

    private void Awake()
    {
        // Replaces the initialised stack, with capacity equal to the pool size.
        Stack = new Stack<BralatraBubbleController>(numberBubble);
        // The bubble object itself is the first pool entry, so it and the clones make
        // numberBubble; it is pushed without being deactivated.
        Stack.Push(bubble.GetComponent<BralatraBubbleController>());
        for (int i = 0; i < numberBubble-1; i++)
        {
            GameObject G = (GameObject)Instantiate(bubble, bubble.transform.position, Quaternion.identity);                      
            G.transform.parent = transform;
            G.transform.localScale = new Vector3(startScale, startScale, 0);
            // Unused bubbles are parked 1000 units below down.
            G.transform.localPosition = new Vector3(down.localPosition.x, down.localPosition.y - 1000, down.localPosition.z);
            Stack.Push(G.GetComponent<BralatraBubbleController>());
            Stack.Peek().Active = false;
        }
    }

    public void RemoveFloating(BralatraBubbleController bub)
    {
        bub.transform.localPosition = new Vector3(down.localPosition.x, down.localPosition.y - 1000, down.localPosition.z);
        bub.transform.localScale = new Vector3(startScale, startScale, 0);
        Stack.Push(bub);
    }

    void Start()
    {
        StartCoroutine(BubbleGenerate(intervalMin));
    }
    IEnumerator BubbleGenerate(float waitTime)
    {
        while (true)
        {
            float downPosition = Random.Range(-rangeDown, rangeDown);
            float upPosition = Random.Range(-rangeUp, rangeUp);
            float scale = Random.Range(minScale, maxScale);

            // When the pool is empty, the coroutine waits one more random interval and tries again
            // rather than creating bubbles.
            if (Stack.Count == 0)
            {
                yield return new WaitForSeconds(Random.Range(intervalMin, intervalMax));
                continue;
            }
            var tbc = Stack.Pop();
            tbc.upPosition = upPosition;
            tbc.maxScale = scale;
            tbc.isFloating = true;
            tbc.bubbleGenerator = this;
            tbc.Active = true;
            // The start point is down shifted sideways by up to rangeDown; the target offset and
            // scale are picked fresh on each release.
            tbc.transform.localPosition = new Vector3(down.localPosition.x + downPosition, down.localPosition.y, down.localPosition.z);

            yield return new WaitForSeconds(Random.Range(intervalMin, intervalMax));
        }
    }
}
