/*
 * Wraps a list of strings in a serializable class; the entries are marked as possibly null.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Bot
{
    [Serializable]
    public class ListOfStrings
    {
        [ItemCanBeNull]
        public List<string> values;
    }
}
