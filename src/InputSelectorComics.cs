/*
 * On click, hands the next tutorial to the current one, saves the chosen input mode as an int,
 * closes the tutorial and reinitializes input in that order.
 */
using UnityEngine;

public class InputSelectorComics : MonoBehaviour
{
    public enum InputType
    {
        Accelerometer,
        Touchscreen
    }

    public InputType Selection;
    public Tutorials CurrentTutorial;
    public Tutorials NexTutorial;

    void OnClick()
    {
        CurrentTutorial.NexTutorial = NexTutorial;

        var safe = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        safe.Set("inputMode",(int)Selection);
        SafeNS.Save();
        CurrentTutorial.Close();
        BralatraInputManager.Instance.Input.Init();
    }
}
