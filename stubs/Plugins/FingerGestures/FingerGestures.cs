// Stand-in for the FingerGestures library (FingerGestures, Finger, FingerUpDetector, FingerUpEvent, ScreenRaycaster): fingers the host feeds with FingerGestures.StandInTouch.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class FingerGestures : MonoBehaviour
{
    public class Finger
    {
        bool _prevDown;
        int _changedFrame = -1;

        public Finger(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
        public bool IsDown { get; private set; }
        public Vector2 Position { get; private set; }
        public Vector2 StartPosition { get; private set; }

        // Down in the previous frame: the state before this frame's change, if it changed this frame.
        public bool WasDown
        {
            get { return _changedFrame == Time.frameCount ? _prevDown : IsDown; }
        }

        internal void Set(bool down, Vector2 position)
        {
            if (_changedFrame != Time.frameCount)
                _prevDown = IsDown;
            _changedFrame = Time.frameCount;
            if (down && !IsDown)
                StartPosition = position;
            IsDown = down;
            Position = position;
        }
    }

    public interface IFingerList : IEnumerable<Finger>
    {
        int Count { get; }
        Finger this[int index] { get; }
    }

    class FingerList : List<Finger>, IFingerList
    {
    }

    static readonly List<Finger> _fingers = new List<Finger>();

    public static IFingerList Touches
    {
        get
        {
            var list = new FingerList();
            list.AddRange(_fingers.FindAll(f => f.IsDown));
            return list;
        }
    }

    public static Finger GetFinger(int index)
    {
        while (_fingers.Count <= index)
            _fingers.Add(new Finger(_fingers.Count));
        return _fingers[index];
    }

    public static void StandInReset()
    {
        _fingers.Clear();
    }

    // Host input: finger `index` is down (or lifted) at a screen position (pixels, origin bottom-left).
    public static void StandInTouch(int index, bool down, Vector2 position)
    {
        var finger = GetFinger(index);
        var wasDown = finger.IsDown;
        finger.Set(down, position);
        if (wasDown && !down)
            foreach (var d in FindObjectsOfType<FingerUpDetector>())
                if (d.enabled)
                    d.Raise(new FingerUpEvent { Finger = finger, Position = position });
    }
}

public class FingerEvent
{
    public FingerGestures.Finger Finger { get; internal set; }
    public Vector2 Position { get; internal set; }
}

public class FingerUpEvent : FingerEvent
{
}

public abstract class FingerEventDetector<T> : MonoBehaviour where T : FingerEvent
{
    public delegate void FingerEventHandler(T eventData);
}

public class FingerUpDetector : FingerEventDetector<FingerUpEvent>
{
    public event FingerEventHandler OnFingerUp;

    internal void Raise(FingerUpEvent e)
    {
        if (OnFingerUp != null) OnFingerUp(e);
    }
}

public class ScreenRaycaster : MonoBehaviour
{
    // Casts the camera's ray through the screen point against the scene's colliders; flag kept from the game's copy, unused.
    public static bool Raycast2(Camera camera, Vector2 screenPos, ref RaycastHit hit, bool flag)
    {
        RaycastHit h;
        if (!Physics.Raycast(camera.ScreenPointToRay(screenPos), out h))
            return false;
        hit = h;
        return true;
    }
}
