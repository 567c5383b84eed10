/*
 * Names a calculated value with an identifier and its formulas. Both constructors leave Formula
 * null, the one-argument form sets Ident to zero, and ToString shows the name.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public struct CalcValue
    {
        public int Ident;
        public string Name;
        public CalcFormula[] Formula;

        public CalcValue(string name)
        {
            Ident = 0;
            Name = name;
            Formula = null;
        }

        public CalcValue(int ident, string name)
        {
            Ident = ident;
            Name = name;
            Formula = null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
