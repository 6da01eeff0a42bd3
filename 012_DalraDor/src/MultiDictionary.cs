/*
 * A string-keyed dictionary of MultiValue entries that adds only an empty constructor.
 */
using System.Collections.Generic;
using DalraDor;
using UnityEngine;

public class MultiDictionary : Dictionary<string, MultiValue>
{
    public MultiDictionary()
    {

    }
}
