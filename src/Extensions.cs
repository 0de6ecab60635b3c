/*
 * Provides an integer grid point with value equality and conversion to world space. It also has
 * Transform, GameObject and MonoBehaviour helpers for loading prefabs, reparenting, finding
 * children by name and toggling panels through NGUITools.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Equals compares X and Y, but == is not overloaded, so == still compares references.
/// </summary>
[Serializable]
public class Point2
{
    [SerializeField]
    public int X;
    [SerializeField]
    public int Y;

    public Point2()
    {}

    public Point2(Point2 pt)
    {
        X = pt.X;
        Y = pt.Y;
    }

    public Point2(int x, int y)
    {
        X = x;
        Y = y;
    }

    public override bool Equals(object obj)
    {
        var pt = obj as Point2;

        if (pt == null)
            return false;

        return X == pt.X && Y == pt.Y;
    }

    public override int GetHashCode()
    {
        // Hashes the "X;Y" text, so (3,-1) hashes "3;-1" and equal points hash alike. Changing X
        // or Y while the point is a dictionary key breaks lookup.
        return ToString().GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("{0};{1}", X, Y);
    }

    public static Vector3 operator *(Point2 pt, float f)
    {
        // Grid X maps to world x and grid Y to world z on the ground plane, so (2,5)*1.5 gives
        // (3,0,7.5).
        return new Vector3(pt.X * f, 0, pt.Y * f);
    }

    public static Point2 operator +(Point2 pt1, Point2 pt2)
    {
        return new Point2(pt1.X + pt2.X, pt1.Y + pt2.Y);
    }
}

public static class Extensions
{
    public static GameObject InstantiateResource(this string name)
    {
        // The name is a Resources path. A missing asset, or one that is not a GameObject, throws
        // FileNotFoundException.
        var loadingResource = Resources.Load(name, typeof(GameObject)) as GameObject;

        if (loadingResource == null)
            throw new FileNotFoundException(name);

        // Returns the new clone, not the loaded prefab.
        loadingResource = (GameObject)UnityEngine.Object.Instantiate(loadingResource);

        return loadingResource;
    }

    //-------------------------старт магии
    public static Transform Parent(this Transform child, Transform parent)
    {
        if (child == null)
            throw new ArgumentNullException("child");
        if (parent == null)
            throw new ArgumentNullException("parent");

        // Returns the child so calls can be chained.
        child.parent = parent;

        return child;
    }

    // этот метод сработает только если дочерний трансформ является компонентом Unity скрипта
    public static T Parent<T>(this T child, Transform parent) where T : MonoBehaviour
    {
        if (child == null)
            throw new ArgumentNullException("child");
        if (parent == null)
            throw new ArgumentNullException("parent");

        child.transform.parent = parent;

        return child;
    }

    public static Transform UnParent(this Transform child)
    {
        if (child == null)
            throw new ArgumentNullException("child");

        child.parent = null;

        return child;
    }

    public static T UnParent<T>(this T child) where T : MonoBehaviour
    {
        if (child == null)
            throw new ArgumentNullException("child");

        child.transform.parent = null;

        return child;
    }

    public static MoveDirection Inv(this MoveDirection dir)
    {
        switch (dir)
        {
            case MoveDirection.Left:
                return MoveDirection.Right;
            case MoveDirection.Up:
                return MoveDirection.Down;
            case MoveDirection.Right:
                return MoveDirection.Left;
            case MoveDirection.Down:
                return MoveDirection.Up;
        }

        // Any value other than the four directions throws.
        throw new ArgumentOutOfRangeException("dir");
    }

    public static Transform FindRecursive(this Transform transform, string name)
    {
        // Direct children are checked first, and only then is each child's subtree searched
        // depth-first. So a direct child wins over any deeper match, and an earlier child's
        // subtree wins over a later one's.
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (transform.GetChild(i).name == name)
            {
                return transform.GetChild(i);
            }
        }

        for (int i = 0; i < transform.childCount; ++i)
        {
            var childTransform = FindRecursive(transform.GetChild(i), name);

            if (childTransform != null)
            {
                return childTransform;
            }
        }

        // Returns null when no descendant has the name.
        return null;
    }
    

    //-------------------------конец магии

    public static void Show(this MonoBehaviour panel)
    {
        // Toggles the whole GameObject, not just the component. For example, Door's
        // ChapterSelectorPanel.Hide hides the panel's object.
        NGUITools.SetActive(panel.gameObject, true);
    }

    public static void Hide(this MonoBehaviour panel)
    {
        NGUITools.SetActive(panel.gameObject, false);
    }

    public static void Show(this GameObject panel)
    {
        NGUITools.SetActive(panel, true);
    }

    public static void Hide(this GameObject panel)
    {
        NGUITools.SetActive(panel, false);
    }
}
