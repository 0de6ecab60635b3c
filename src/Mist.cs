using System;
using UnityEngine;

public class Mist : MonoBehaviour
{
    public float[] PositionsPerChapter;
    public GameObject[] ChaptersIcons;
    private UIDraggableCamera _draggableCamera;
    private Transform _constraint;

    private void OnEnable()
    {
        _draggableCamera = transform.parent.parent.GetComponentInChildren<UIDraggableCamera>();
        _constraint = transform.FindChild("Constraint");
        StartCoroutine(UpdateMapStarter());
        Messenger.AddListener("UpdtMap", UpdateMap);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener("UpdtMap", UpdateMap);
    }

    //Ждем когда все инициализируется и обновляем карту
    private System.Collections.IEnumerator UpdateMapStarter()
    {
        yield return null;
        UpdateMap();
    }

    private void UpdateMap()
    {
        var safe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();

        // Walks chapters 2 to 4 and stops at the first one whose unlock flag is missing or false;
        // if all are unlocked, the mist does not move.
        for (int i = 2; i <= 4; i++)
        {
            bool exists;
            // A stored true only counts when the key exists.
            bool final = safe.Get<bool>(String.Format("_unlckch{0}", i), out exists) && exists;

            //Если не нашел, значит не создал. Проверяем, не финальный ли это чаптер
            if (final) continue;

            MoveMistAfterChapter(i - 1);
            break;
        }
    }

    public int GetRightLimit()
    {
        var safe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();

        for (int i = 2; i <= 4; i++)
        {
            bool exists;
            bool final = safe.Get<bool>(String.Format("_unlckch{0}", i), out exists) && exists;

            //Если не нашел, значит не создал. Проверяем, не финальный ли это чаптер
            if (final) continue;

            // Returns a zero-based index into PositionsPerChapter: chapter 2 locked gives 0,
            // chapter 3 locked gives 1.
            return i - 2;
        }
        // All chapters open: the furthest mist position.
        return PositionsPerChapter.Length - 1;
    }

    /// <summary>
    /// Передвигает карту в положение xChapter
    /// </summary>
    /// <param name="ch">Конечная позиция</param>
    private void MoveMistAfterChapter(int ch)
    {
        // Converts the one-based chapter to an index, so chapter 1 uses PositionsPerChapter[0].
        ch--;
        //меняем позицию косынки
        transform.localPosition = new Vector3(PositionsPerChapter[ch], 0, 0);
        //меняем Constraint и выставляем кастомные границы для мепки
        var bounds = NGUIMath.CalculateAbsoluteWidgetBounds(_draggableCamera.rootForBounds);
        var max = bounds.max;
        // The draggable camera may not pan right of the Constraint child, which moves with the
        // mist.
        max.x = _constraint.position.x;
        bounds.max = max;
        _draggableCamera.CustomBounds = bounds;
        _draggableCamera.UseCustomBounds = true;

        //делаем активными иконки побережий
        for (var i = 1; i < ChaptersIcons.Length; i++)
            ChaptersIcons[i].SetActive(ch >= i);
    }
}
