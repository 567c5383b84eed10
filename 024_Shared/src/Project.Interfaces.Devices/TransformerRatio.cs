/*
 * Holds a transformer ratio that defaults to 1:1. ToString puts the output side first, so new
 * TransformerRatio(100, 5) prints "5:100".
 */
using System;

namespace Add.Interfaces
{
    public class TransformerRatio
    {


        public int RatioIn = 1;
        public int RatioOut = 1;

        public TransformerRatio(int In, int Out)
        {
            RatioIn = In;
            RatioOut = Out;
        }

        public TransformerRatio()
        {
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}", RatioOut, RatioIn);
        }
    }
}
