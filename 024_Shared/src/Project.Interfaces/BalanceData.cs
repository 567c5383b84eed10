using System;

namespace Add.Interfaces
{
    [Serializable]
    public struct BalanceData
    {
        /// <summary>
        /// Дата за сутки
        /// </summary>
        public DateTime Date;

        /// <summary>
        /// Cуммарный вход
        /// </summary>
        public double Input;

        /// <summary>
        /// Суммарный выход
        /// </summary>
        public double Output;

        /// <summary>
        /// Кол-во значений входа
        /// </summary>
        public int InCount;

        /// <summary>
        /// Кол-во значений выхода
        /// </summary>
        public int OutCount;

        /// <summary>
        /// Абсолютное значение баланса
        /// </summary>
        public double AbsBal
        {
            // Positive when input exceeds output.
            get { return Input - Output; }
        }

        /// <summary>
        /// Процентное значение баланса
        /// </summary>
        public double RelBal
        {
            get
            {
                // Gives the share of input lost, in percent. For example, Input 200 and Output 150
                // give 25. With zero input, the result is 0 if output is also zero, and negative
                // infinity otherwise.
                if(Input == 0)
                {
                    if(Output == 0)
                        return 0;
                    return Double.NegativeInfinity;
                }
                return ((Input - Output) * 100) / Input ;
            }
        }

        public BalanceData(DateTime date, double input, double output, int inCount, int outCount)
        {
            Date = date;
            Input = input;
            Output = output;
            InCount = inCount;
            OutCount = outCount;
        }
        public double TotalCount
        {
            // The int sum is returned as a double.
            get { return OutCount + InCount; }
        }
    }
}
