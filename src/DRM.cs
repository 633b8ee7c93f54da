/*
 * Collects named die-roll modifiers and keeps their running total, and provides factories for the
 * named modifiers used across the game. DRM stores each DRModifier under its name, so two
 * modifiers with the same name share one entry: SetModifier replaces it, while AddModifier and
 * SubtractModifier change its value. result is updated on every call rather than recomputed, and
 * ConcealmentDr reads it, cast to int, after applying its modifiers. DRModifier holds a value and
 * a name, and its static fields set the fixed values and the names that serve as keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class DRM 
{
    /// <summary>
    /// Running sum of the stored modifier values, starting at 0 and changed incrementally by each
    /// Set, Add or Subtract call.
    /// </summary>
    public float result;
    Dictionary<string, DRModifier> modifiers;
    public DRM()
    {
        modifiers = new Dictionary<string, DRModifier>();
        result = 0;
    }

    /// <summary>
    /// Replaces any entry with the same name, first taking its old value out of result so the total
    /// counts each name once. Example: TEM(-2) then TEM(-1) leaves result at -1, not -3.
    /// </summary>
    public void SetModifier(DRModifier modifier)
    {
        if (modifiers.ContainsKey(modifier.name))
        {
            result -= modifiers[modifier.name].value;
            modifiers[modifier.name] = modifier;
        }
        else
        {
            modifiers.Add(modifier.name, modifier);
        }
        result += modifier.value;
    }

    /// <summary>
    /// Accumulates into an existing same-named entry by changing that stored object's value in
    /// place. A new name stores the passed object itself, so later Add or Subtract calls under that
    /// name change the caller's instance too. Example: TEM(-1) set, then TEM(-1) added, gives an
    /// entry of -2 and a result of -2.
    /// </summary>
    public void AddModifier(DRModifier modifier)
    {
        if (modifiers.ContainsKey(modifier.name))
        {
            modifiers[modifier.name].value += modifier.value;
        }
        else
        {
            modifiers.Add(modifier.name, modifier);
        }
        result += modifier.value;
    }

    /// <summary>
    /// Lowers result by the modifier's value and, for a name already present, lowers that entry's
    /// stored value by the same amount.
    /// </summary>
    public void SubtractModifier(DRModifier modifier)
    {
        if (modifiers.ContainsKey(modifier.name))
        {
            modifiers[modifier.name].value -= modifier.value;
        }
        else
        {
            modifiers.Add(modifier.name, modifier);
        }
        result -= modifier.value;
    } 

    /// <summary>
    /// Returns 0 for a name with no entry, so callers cannot tell an absent modifier from one worth
    /// zero.
    /// </summary>
    public float GetModifier(string name_)
    {
        float modifier = 0;

        if (modifiers.ContainsKey(name_))
        {
            modifier = modifiers[name_].value;
        }
        return modifier;
    }

    public void DebugPrint()
    {
        foreach (KeyValuePair <string, DRModifier> entry in modifiers)
        {
            Debug.Log(entry.Key + " " + entry.Value.value);
        }
    }

    /// <summary>
    /// Builds name=value; pairs for every entry in dictionary enumeration order, and returns an
    /// empty string when no modifier was applied.
    /// </summary>
    public string GetDebug()
    {
        string s = string.Empty;
        foreach (KeyValuePair<string, DRModifier> entry in modifiers)
        {
            s += entry.Key +"="+ entry.Value.value+";" ; 
        }
        return s;
    } 
    
}

/// <summary>
/// A named, signed adjustment to a die roll. The name is the key DRM groups entries by, so the
/// factories below decide which modifiers merge.
/// </summary>
public class DRModifier
{
    public float value;
    public string name;

    public DRModifier(float value_, string name_)
    {        
        value = value_;
        name = name_;
    }

    /// <summary>
    /// These static fields are public and writable, so changing one alters every modifier the
    /// matching factory creates afterwards.
    /// </summary>
    public static float FFMO_VALUE = -1;
    public static float FFNAM_VALUE = -1;
    public static float CX_VALUE = +1;     // Rule 11.1.1
    public static float THROWN_DC_AFPH_VALUE = +1;

    public static float BY_AMBUSH_VALUE = -1;
    public static float VS_AMBUSH_VALUE = +1;
    public static float VS_CX_VALUE = -1;

    public static float FIELD_PROMOTION_NATIONALITY_US_GE_UK_VALUE = -1;    
    public static float FIELD_PROMOTION_MORALE_GREATER_EQUAL_8_VALUE = -1;
    public static float FIELD_PROMOTION_MORALE_LESS_EQUAL_6_VALUE = +1;
    public static float FIELD_PROMOTION_WAS_BROKEN_VALUE = +1;
    public static float FIELD_PROMOTION_NATIONALITY_KMT_RU_IT_VALUE = +1;

    /// <summary>
    /// These names are the dictionary keys in DRM and also the labels shown by GetDebug and
    /// DebugPrint.
    /// </summary>
    public static string FFMO_NAME = "Movement in Open Ground";
    public static string FFNAM_NAME = "Non-Assault Movement";
    public static string CX_NAME = "Exhausted";
    public static string FT_VULNERABILITY_NAME = "FT Vulnerability";

    public static string LEADERSHIP_NAME = "Leadership";
    public static string HINDRANCE_NAME = "Hindrance";
    public static string TEM_NAME = "TEM";
    public static string THROWN_DC_NAME = "Thrown DC";
    public static string THROWN_DC_AFPH_NAME = "Thrown DC AFPh";

    public static string BROKEN_NAME = "vs Broken";
    public static string PINNED_NAME = "vs Pinned";
    public static string BY_AMBUSH_NAME = "by Ambush";
    public static string VS_AMBUSH_NAME = "vs Ambush";
    public static string WITHDRAWING_FROM_MELEE_NAME = "Withdrawing from Melee";
    public static string VS_CX_NAME = "vs CX";

    public static string SNIPER_CHECK_PARTICIPATING_HS_EQUIV_NAME = "HS equiv";

    public static string UNIT_SIZE_NUMBER_NAME = "Unit Size #";

    public static string FIELD_PROMOTION_NATIONALITY_US_GE_UK_NAME = "US, GER, UK";        
    public static string FIELD_PROMOTION_MORALE_GREATER_EQUAL_8_NAME = "Morale >= 8";
    public static string FIELD_PROMOTION_MORALE_LESS_EQUAL_6_NAME = "Morale <= 6";
    public static string FIELD_PROMOTION_WAS_BROKEN_NAME = "Was broken";
    public static string FIELD_PROMOTION_NATIONALITY_KMT_RU_IT_NAME = "KMT, RU, IT";

    public static string FIELD_PROMOTION_CC_ATTACK_RATIO_NAME = "Attack Ratio < 1:1";

    public static DRModifier FIELD_PROMOTION_NATIONALITY_US_GE_UK()
    {
        return new DRModifier(FIELD_PROMOTION_NATIONALITY_US_GE_UK_VALUE, FIELD_PROMOTION_NATIONALITY_US_GE_UK_NAME);
    }

    public static DRModifier FIELD_PROMOTION_MORALE_GREATER_EQUAL_8()
    {
        return new DRModifier(FIELD_PROMOTION_MORALE_GREATER_EQUAL_8_VALUE, FIELD_PROMOTION_MORALE_GREATER_EQUAL_8_NAME);
    }

    public static DRModifier FIELD_PROMOTION_MORALE_LESS_EQUAL_6()
    {
        return new DRModifier(FIELD_PROMOTION_MORALE_LESS_EQUAL_6_VALUE, FIELD_PROMOTION_MORALE_LESS_EQUAL_6_NAME);
    }

    public static DRModifier FIELD_PROMOTION_WAS_BROKEN()
    {
        return new DRModifier(FIELD_PROMOTION_WAS_BROKEN_VALUE, FIELD_PROMOTION_WAS_BROKEN_NAME);
    }

    public static DRModifier FIELD_PROMOTION_NATIONALITY_KMT_RU_IT()
    {
        return new DRModifier(FIELD_PROMOTION_NATIONALITY_KMT_RU_IT_VALUE, FIELD_PROMOTION_NATIONALITY_KMT_RU_IT_NAME);
    }

    /// <summary>
    /// Factories taking value_ leave the amount to the caller, while the parameterless ones use the
    /// fixed static values above.
    /// </summary>
    public static DRModifier FIELD_PROMOTION_CC_ATTACK_RATIO(float value_)
    {
        return new DRModifier(value_, FIELD_PROMOTION_CC_ATTACK_RATIO_NAME);
    }

    public static DRModifier FFMO()
    {
        return new DRModifier(FFMO_VALUE, FFMO_NAME);
    }

    public static DRModifier FFNAM()
    {
        return new DRModifier(FFNAM_VALUE, FFNAM_NAME);
    }

    public static DRModifier CX()
    {
        return new DRModifier(CX_VALUE, CX_NAME);
    }

    public static DRModifier FT_VULNERABILITY(float value_)
    {
        return new DRModifier(value_, FT_VULNERABILITY_NAME);
    }

    public static DRModifier LEADERSHIP(float value_)
    {
        return new DRModifier(value_, LEADERSHIP_NAME);
    }

    public static DRModifier HINDRANCE(float value_)
    {
        return new DRModifier(value_, HINDRANCE_NAME);
    }

    public static DRModifier TEM(float value_)
    {
        return new DRModifier(value_, TEM_NAME);
    }

    public static DRModifier THROWN_DC(float value_)
    {
        return new DRModifier(value_, THROWN_DC_NAME);
    }

    public static DRModifier THROWN_DC_AFPH()
    {
        return new DRModifier(THROWN_DC_AFPH_VALUE, THROWN_DC_AFPH_NAME);
    }

    public static DRModifier BROKEN(float value_)
    {
        return new DRModifier(value_, BROKEN_NAME);
    }

    public static DRModifier PINNED(float value_)
    {
        return new DRModifier(value_, PINNED_NAME);
    }

    public static DRModifier BY_AMBUSH()
    {
        return new DRModifier(BY_AMBUSH_VALUE, BY_AMBUSH_NAME);
    }

    public static DRModifier VS_AMBUSH()
    {
        return new DRModifier(VS_AMBUSH_VALUE, VS_AMBUSH_NAME);
    }

    public static DRModifier WITHDRAWING_FROM_MELEE(float value_)
    {
        return new DRModifier(value_, WITHDRAWING_FROM_MELEE_NAME);
    }

    public static DRModifier VS_CX()
    {
        return new DRModifier(VS_CX_VALUE, VS_CX_NAME);
    }

    public static DRModifier SNIPER_CHECK_PARTICIPATING_HS_EQUIV(float value_)
    {
        return new DRModifier(value_, SNIPER_CHECK_PARTICIPATING_HS_EQUIV_NAME);
    }

    public static DRModifier UNIT_SIZE_NUMBER(float value_)
    {
        return new DRModifier(value_, UNIT_SIZE_NUMBER_NAME);
    }
}
