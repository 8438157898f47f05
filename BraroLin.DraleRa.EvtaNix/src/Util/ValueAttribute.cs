/*
 * Attribute that attaches an integer, set only through the constructor, to a member.
 */
using System;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    internal class ValueAttribute : Attribute
    {
        public int Value { get; private set; }

        public ValueAttribute(int value)
        {
            Value = value;
        }
    }
}
