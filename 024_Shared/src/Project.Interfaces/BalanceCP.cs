using System;

namespace Add.Interfaces
{
    [Serializable]
    public struct BalanceCP
    { 
        /// <summary>
        /// ЕУТУ
        /// </summary>
        public int CPID;

        /// <summary>
        /// Является ли ТУ входом или выходом
        /// </summary>
        public bool IsInput;

        /// <summary>
        /// IsInput defaults to false, so this overload describes an output point.
        /// </summary>
        public BalanceCP(int cpid)
        {
            CPID = cpid;
            IsInput = false;
        }

        public BalanceCP(int cpid, bool isInput)
        {
            CPID = cpid;
            IsInput = isInput;
        }
    }
}
