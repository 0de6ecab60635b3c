/*
 * An editor helper, run from the component's context menu, that snaps a map point's collider,
 * background, label, lock sprite and star children to one fixed layout.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConfigPointsMap : MonoBehaviour {

    [ContextMenu("Do Align")]
    void EDITOR_ConfigPoints ()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        collider.center = new Vector3(0, -6.2f, 0);
        collider.size = new Vector3(87.64f, 88.81f, 0);

        // FindChild returns null for a missing child, so every named child must exist. Otherwise
        // the method stops partway with a NullReferenceException, and the earlier changes stay
        // applied.
        UISprite sprite = transform.FindChild("Background").GetComponent<UISprite>();
        sprite.width = 100;
        sprite.height = 84;
        sprite.cachedTransform.localPosition = new Vector3(0.0f, -16.20221f);

        UILabel label = transform.FindChild("Label").GetComponent<UILabel>();
        label.fontSize = 39;
        label.cachedTransform.localPosition = new Vector3(-3.66f, 3.534275f, 0);

        sprite = transform.FindChild("Lock").GetComponent<UISprite>();
        sprite.width = 100;
        sprite.height = 96;
        sprite.cachedTransform.localPosition = new Vector3(0.0f, -10.20221f, 0.0f);

        // Each On star sits about (1.593, 2.492) from its Off star. For star 1: -26.31409 -
        // (-27.9071) = 1.593.
        transform.FindChild("Star 1 Off").localPosition = new Vector3(-27.9071f, -36.93681f, 0.0f);
        transform.FindChild("Star 1 On").localPosition = new Vector3(-26.31409f, -34.44468f, 0.0f);
        transform.FindChild("Star 2 Off").localPosition = new Vector3(0.8537292f, -42.48599f, 0.0f);
        transform.FindChild("Star 2 On").localPosition = new Vector3(2.446747f, -39.99387f, 0.0f);
        transform.FindChild("Star 3 Off").localPosition = new Vector3(29.66721f, -36.93681f, 0.0f);
        transform.FindChild("Star 3 On").localPosition = new Vector3(31.26022f, -34.44468f, 0.0f);
    }
}
