/*
 * Records the current and voltage transformer ratios in effect from a date. The parameterless
 * constructor keeps the field defaults: the current local time and ratios of 1. ToString lists all
 * three values.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class TransformerByDate
    {
        public TransformerByDate()
        {
        }

        public TransformerByDate(DateTime date, float currentRatio, float voltageRatio)
        {
            this.date = date;
            this.currentRatio = currentRatio;
            this.voltageRatio = voltageRatio;
        }

        public DateTime date = DateTime.Now;
        public float currentRatio = 1;
        public float voltageRatio = 1;

        public override string ToString()
        {
            return String.Format("Date: {0}, currentRatio: {1}, voltageRatio: {2}", date, currentRatio, voltageRatio);
        }
    }

    
}
