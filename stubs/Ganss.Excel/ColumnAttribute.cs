// Stand-in of the ExcelMapper package (namespace Ganss.Excel), which no registry here serves:
// only the Column attribute with the two constructors that the nomenclature and code classes use.
using System;

namespace Ganss.Excel
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; }
        public int Index { get; }

        public ColumnAttribute(string name) { Name = name; }

        public ColumnAttribute(int index) { Index = index; }
    }
}
