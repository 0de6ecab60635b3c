/*
 * Scatters copies of Source around a circle under this object, each with a random sprite from
 * Sprites, and spins the whole ring about Z every frame.
 */
using UnityEngine;

public class BralatraCloudGenerator : MonoBehaviour
{

    public GameObject Source;
    public string[] Sprites;
    public Vector2 AngleRange;
    public Vector2 RadiusRange;
    public float Rotator = 5f;

    [ContextMenu("Do")]
    void Do()
    {
        // The angle advances by a random amount from AngleRange on each pass, and placement stops
        // once it reaches 360 degrees.
        for (float angle = 0; angle < 360f; )
        {
            var n = (GameObject)Instantiate(Source);
            n.transform.Parent(this.transform);
            var radius = Random.Range(RadiusRange.x, RadiusRange.y);
            n.transform.localPosition = new Vector3(radius * Mathf.Cos(angle * Mathf.PI / 180), radius * Mathf.Sin(angle * Mathf.PI / 180));
            var sprite = n.GetComponent<UISprite>();
            sprite.spriteName = Sprites[Random.Range(0, Sprites.Length)];
            sprite.MakePixelPerfect();
            // Turns each copy so its local up axis points outward: at angle 90 the position is (0,
            // radius) and the Z rotation is 0.
            n.transform.localEulerAngles = new Vector3(0f, 0f, angle - 90f);
            angle += Random.Range(AngleRange.x, AngleRange.y);
        }
    }

    void Update()
    {
        // Rotator is in degrees per second.
        transform.Rotate(0, 0, Rotator*Time.deltaTime);
    }
}
