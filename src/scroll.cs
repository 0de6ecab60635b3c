/*
 * Scrolls the shared material's texture offset each frame at constant per-axis speeds.
 */
using UnityEngine;

// 移動マテリアル制御クラス
public class scroll : MonoBehaviour
{
     // スクロールスピード
     public float scrollSpeedX = 0.5f;

     public float scrollSpeedY = 0.5f;

     void Update ()
     {
         float offsetX = Time.time * this.scrollSpeedX;
         float offsetY = Time.time * this.scrollSpeedY;
         // Changing the shared material makes every renderer that uses it scroll too.
         base.renderer.sharedMaterial.mainTextureOffset = new Vector2(offsetX, offsetY);
     }
}
