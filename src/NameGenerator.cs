/*
 * Builds nation names from index pairs into the Names.firstName and Names.lastName lists.
 * GetRandomNameCode chooses the pair, ParseNameCode turns it into text, and GetNameCodeAsString
 * serialises it. In a pair, -1 means that part is left out.
 */
using UnityEngine;

public class NameGenerator : MonoBehaviour
{


    public int[] GetRandomNameCode()
    {
        int[] nationNameCode = new int[2];

        // The upper bound is exclusive, so the first index is -1 or a valid index.
        nationNameCode[0] = Random.Range(-1, Names.firstName.Count);
        // If the first part is absent, the last index starts at 0, so every name has at least one
        // part.
        var j = (nationNameCode[0] < 0) ? 0 : -1;
        nationNameCode[1] = Random.Range(j, Names.lastName.Count);

        return nationNameCode;
    }

    /// <summary>
    /// Each index is followed by an underscore, trailing one included: {3, -1} gives "3_-1_".
    /// </summary>
    public string GetNameCodeAsString(int[] code)
    {
        string codeString = "";

        foreach (int i in code)
        {
            codeString += $"{i}_";
        }

        return codeString;
    }

    public string ParseNameCode(int[] code)
    {
        string s = "";

        if (code[0] > -1)
        {
            s += Names.firstName[code[0]];

            if (code[1] > -1)
            {
                s += Names.lastName[code[1]];
            }
        }
        else
        {
            // A lone last part has its first letter capitalised; with both parts present, the two
            // are joined with no separator.
            string last = Names.lastName[code[1]];
            s += $"{char.ToUpper(last[0])}{last.Substring(1)}";
        }

        return s;
    }

}
