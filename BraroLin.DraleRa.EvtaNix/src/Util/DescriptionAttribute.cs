/*
 * Attribute that attaches a display text to a field, read back by the Description extension.
 */
using System;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    internal class DescriptionAttribute : Attribute
    {
        public string Description { get; private set; }

        public DescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
