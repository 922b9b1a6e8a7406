/*
 * Wraps a list of integers in a serializable class with one public field.
 */
using System;
using System.Collections.Generic;

namespace Bot
{
    [Serializable]
    public class ListOfInts
    {
        public List<int> values;
    }
}
