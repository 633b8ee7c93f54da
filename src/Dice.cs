/*
 * Rolls six-sided dice through Unity's Random and wraps the results in DiceRoll objects that carry
 * each die, their sum and a doubles flag. Roll sums N calls of GetDiceRoll. RandomSelection and
 * RandomSelectUnits roll one die per item to pick the items that share the highest roll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Dice : AbstractFact
{
    public static char DICE_ROLL_DELIMITER = '#';
    public List<int> logFileRolls;
    public int logFileIndex;

    public override void IsInitialized()
    {
        vM.Log("Dice created");
    }

    // Returns the result of a two-die roll.
    public DiceRoll Roll()
    {                 
        return Roll(2);
    }    

    // Returns the result of a N-die roll, (e.g. 2-die roll, 3-die, etc.) where N = number.
    public DiceRoll Roll(int number)
    {
        int sum = 0;        
        List<int> result = new List<int>();

        for (int i = 0; i < number; i++)
        {
            int roll = GetDiceRoll();

            result.Add(roll);
            sum += roll;
        }
        
        return new DiceRoll(result, sum);
    }

    /// <summary>
    /// Rolls one die for each index from 0 to number-1 and stores each roll as the key with its
    /// index as the value, in the order the comparer gives.
    /// </summary>
    public SortedList<int, int> RandomSelection(int number)
    {
        SortedList<int,int> sortedList = new SortedList<int,int>(new DuplicateKeyComparerHighToLow<int>());
        
        for (int i = 0; i < number; i++)
        {            
            sortedList.Add(Roll(1).sum, i);
        }
        return sortedList;
    }

    public List<Unit> RandomSelectUnits(List<Unit> input)
    {
        List<Unit> output = new List<Unit>();
        SortedList<int, int> sortedList = RandomSelection(input.Count);

        int prevDR = 0;
        // The first entry is always taken, and later ones only while their roll is not below the
        // previous one. With a high-to-low order, every unit tied for the top roll is returned.
        // Example: rolls 4, 6, 6 for three units give units 1 and 2.
        foreach (KeyValuePair<int, int> entry in sortedList)
        {
            if (output.Count >= 1 && entry.Key < prevDR)
            {
                break;
            }

            prevDR = entry.Key;
            output.Add(input[entry.Value]);
        }
        return output;
    }

    public List<Unit> RandomSelectUnits(List<MMC> input)
    {
        List<Unit> output = new List<Unit>();
        SortedList<int, int> sortedList = RandomSelection(input.Count);

        int prevDR = 0;
        foreach (KeyValuePair<int, int> entry in sortedList)
        {
            if (output.Count >= 1 && entry.Key < prevDR)
            {
                break;
            }

            prevDR = entry.Key;
            output.Add(input[entry.Value]);
        }
        return output;
    }

    // Returns a pseudo-random number using the Random object.
    private int GetDiceRoll()
    {
        // Unity's int Range excludes the upper bound, giving a value from 1 to 6.
        int roll = Random.Range(1, 7);
        return roll;
    }
}

public class DiceRoll : AbstractFact
{
    public List<int> result;
    public int sum;
    public bool isDoubles;

    public DiceRoll(List<int> result_, int sum_)
    {
        result = result_;
        sum = sum_;
        // isDoubles is true only for exactly two dice with equal faces.
        if (result.Count == 2 && result[0] == result[1])
        {
            isDoubles = true;
        }
        else
        {
            isDoubles = false;
        }
    }

    public override void IsInitialized()
    {

    }
}
