/*
 * Shows and toggles the stored input mode. OnEnable and OnClick both reload "inputMode" from
 * SafeNS before using it. A click flips the mode, updates the label and saves.
 */
using UnityEngine;
using I2.Loc;


public class nGuiToggleInput : MonoBehaviour
{
    public UILabel Label;

	void OnEnable()
	{
        SafeNS ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool frsh;
        int inputMode = ns.Get<int>("inputMode", out frsh);
        Do(inputMode);
	}

    void Do(int mode)
    {
        // Mode 0 selects code_input_acc, and any other value selects code_input_joy.
        Label.text = mode == 0 ?
            I2.Loc.ScriptLocalization.code_input_acc : I2.Loc.ScriptLocalization.code_input_joy;
    }

    void OnClick()
    {
        SafeNS ns = new SafeNS("BRALATRA_Obj2");
        SafeNS.Load();
        bool frsh;
        int inputMode = ns.Get<int>("inputMode", out frsh);

        // A stored 1 becomes 0, and any other value becomes 1.
        inputMode = inputMode == 1 ? 0 : 1;
        Do(inputMode);
        ns.Set<int>("inputMode", inputMode);
        SafeNS.Save();
    }
}
