/*
 * Combines firepower multipliers by name into a running product and defines the named multipliers
 * used when resolving fire. FPM starts result at 1 and multiplies it by each FPModifier.
 * SetModifier replaces a same-named factor, AddModifier compounds it, and HasModifier lets callers
 * test whether a name was applied.
 */
using System.Collections.Generic; 

public class FPM
{
    /// <summary>
    /// Product of all stored factors, starting at 1, so an FPM with no modifiers leaves firepower
    /// unchanged.
    /// </summary>
    public float result;
    Dictionary<string, FPModifier> modifiers;
    public FPM()
    {
        modifiers = new Dictionary<string, FPModifier>();
        result = 1;
    }

    /// <summary>
    /// Divides the old same-named factor out of result before multiplying by the new one. Example:
    /// from result 1, setting Long Range Fire 0.5 gives 0.5, and setting it again stays at 0.5
    /// rather than 0.25.
    /// </summary>
    public void SetModifier(FPModifier modifier)
    {
        if (modifiers.ContainsKey(modifier.name))
        {
            result /= modifiers[modifier.name].value;
            modifiers[modifier.name] = modifier;
        }
        else 
        {
            modifiers.Add(modifier.name, modifier);
        }   
        result *= modifier.value;
    }

    /// <summary>
    /// Multiplies a same-named entry in place, so repeated calls compound: two PB Fire factors of 2
    /// give an entry and a result of 4.
    /// </summary>
    public void AddModifier(FPModifier modifier)
    {
        if (modifiers.ContainsKey(modifier.name))
        {
            modifiers[modifier.name].value *= modifier.value;     
        }
        else
        {
            modifiers.Add(modifier.name, modifier);            
        }
        result *= modifier.value;
    }

    public bool HasModifier(string name)
    {
        return modifiers.ContainsKey(name);
    }
}

public class FPModifier
{
    public float value;
    public string name;

    public FPModifier(float value_, string name_)
    {
        value = value_;
        name = name_;
    }
    /// <summary>
    /// These values are multipliers, not additions: 0.5 halves firepower, 2 doubles it and 3
    /// triples it.
    /// </summary>
    public static float CONCEALED_VALUE = 0.5f;
    public static float DASH_VALUE = 0.5f;
    public static float SPRAYING_FIRE_VALUE = 0.5f;
    public static float LONG_RANGE_FIRE_VALUE = 0.5f;
    public static float FP_FIRE_VALUE = 0.5f;
    public static float TPB_FIRE_VALUE = 3;
    public static float PB_FIRE_VALUE = 2;
    public static float PINNED_FIRE_VALUE = 0.5f;
    public static float SMC_FIRE_VALUE = 0.5f;
    public static float FT_HEIGHT_VALUE = 0.5f;
    public static float ADVANCING_FIRE_VALUE = .5f;
    public static float SUBSEQUENT_FIRST_FIRE_VALUE = .5f;

    /// <summary>
    /// DASH and CONCEALED both use the key Area Fire, so they share one entry. SetModifier with one
    /// replaces the other, while AddModifier multiplies them to 0.25.
    /// </summary>
    public static string DASH_NAME = "Area Fire";
    public static string CONCEALED_NAME = "Area Fire";

    public static string SPRAYING_FIRE_NAME = "Spraying Fire";
    public static string LONG_RANGE_FIRE_NAME = "Long Range Fire";
    public static string FP_FIRE_NAME = "FP Fire";
    public static string TPB_FIRE_NAME = "TPB Fire";
    public static string PB_FIRE_NAME = "PB Fire";
    public static string PINNED_FIRE_NAME = "Pinned Firer";
    public static string SMC_FIRE_NAME = "SMC Fire";
    public static string FT_HEIGHT_NAME = "FT Height Disadvantage";
    public static string ADVANCING_FIRE_NAME = "Advancing Fire";
    public static string SUBSEQUENT_FIRST_FIRE_NAME = "Subsequent First Fire";

    public static FPModifier SPRAYING_FIRE() 
    {
        return new FPModifier(SPRAYING_FIRE_VALUE, SPRAYING_FIRE_NAME);
    }

    public static FPModifier LONG_RANGE_FIRE()
    {
        return new FPModifier(LONG_RANGE_FIRE_VALUE, LONG_RANGE_FIRE_NAME);
    }

    public static FPModifier FP_FIRE()
    {
        return new FPModifier(FP_FIRE_VALUE, FP_FIRE_NAME);
    }

    public static FPModifier TPB_FIRE()
    {
        return new FPModifier(TPB_FIRE_VALUE, TPB_FIRE_NAME);
    }

    public static FPModifier PB_FIRE()
    {
        return new FPModifier(PB_FIRE_VALUE, PB_FIRE_NAME);
    }

    public static FPModifier PINNED_FIRE()
    {
        return new FPModifier(PINNED_FIRE_VALUE, PINNED_FIRE_NAME);
    }

    public static FPModifier SMC_FIRE()
    {
        return new FPModifier(SMC_FIRE_VALUE, SMC_FIRE_NAME);
    }

    public static FPModifier FT_HEIGHT()
    {
        return new FPModifier(FT_HEIGHT_VALUE, FT_HEIGHT_NAME);
    }

    public static FPModifier SUBSEQUENT_FIRST_FIRE()
    {
        return new FPModifier(SUBSEQUENT_FIRST_FIRE_VALUE, SUBSEQUENT_FIRST_FIRE_NAME);
    }

    public static FPModifier ADVANCING_FIRE()
    {
        return new FPModifier(ADVANCING_FIRE_VALUE, ADVANCING_FIRE_NAME);
    }

    public static FPModifier CONCEALED()
    {
        return new FPModifier(CONCEALED_VALUE, CONCEALED_NAME);
    }

    public static FPModifier DASH()
    {
        return new FPModifier(DASH_VALUE, DASH_NAME);
    }
}
