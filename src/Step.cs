/*
 * Fades this object's material alpha from 1 to 0 over about three seconds, starting one frame
 * after Awake, then destroys the parent object.
 */
using UnityEngine;
using System.Collections;

public class Step : MonoBehaviour
{
    private Material _material;
    private float _alpha = 1f;

    private void Awake()
    {
        _material = renderer.material;
        StartCoroutine(DoFade());
    }

    private IEnumerator DoFade()
    {
        yield return null;

        var c = _material.color;
        while (_alpha >= 0f)
        {
            _alpha -= Time.deltaTime/3;
            c.a = Mathf.Clamp01(_alpha);
            _material.color = c;

            yield return null;
        }
        Destroy(transform.parent.gameObject);
    }
}
