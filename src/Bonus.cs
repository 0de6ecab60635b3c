/*
 * Builds the display and store data for one bonus kind: GetBonus fills a fresh struct with a
 * localized title and description, a store SKU and an icon sprite name, all chosen by the
 * requested type. For BonusType.None no case matches, so only Type is set and the string fields
 * stay null.
 */
using System;
using I2.Loc;

[Serializable]
public struct Bonus
{
    public string SpriteIconName;
    public string Title;
    public string Descriprion;
    public string Sku;
    public BonusType Type;

    /// <summary>
    /// Each call returns a new value-type copy, so changing the result does not affect later calls.
    /// </summary>
    public static Bonus GetBonus(BonusType type)
    {
        var bonus = new Bonus();
        bonus.Type = type;

        // Localized strings are read at call time, so a bonus built before a language switch keeps
        // the old text.
        switch (type)
        {
            case BonusType.FreezeTime:
                bonus.Title = ScriptLocalization.code_bonus_freeze;
                bonus.Descriprion = ScriptLocalization.code_bonus_freeze_desc;
                bonus.Sku = "belvevio.sleepwalkers.icebomb";
                bonus.SpriteIconName = "freez";
                break;

            case BonusType.ShowPath:
                bonus.Title = ScriptLocalization.code_bonus_path;
                bonus.Descriprion = ScriptLocalization.code_bonus_path_desc;
                bonus.Sku = "belvevio.sleepwalkers.path";
                bonus.SpriteIconName = "path";
                break;

            case BonusType.SpeedUp:
                bonus.Title = ScriptLocalization.code_bonus_speedup;
                bonus.Descriprion = ScriptLocalization.code_bonus_speedup_desc;
                bonus.Sku = "belvevio.sleepwalkers.speedup";
                bonus.SpriteIconName = "speed";
                break;

            case BonusType.Ticket:
                bonus.Title = ScriptLocalization.code_bonus_ticket;
                bonus.Descriprion = ScriptLocalization.code_bonus_ticket_desc;
                bonus.Sku = "belvevio.sleepwalkers.ticket";
                bonus.SpriteIconName = "ticket";
                break;
        }

        return bonus;
    }

    public enum BonusType
    {
        FreezeTime, SpeedUp, ShowPath, Ticket, None
    }
}
