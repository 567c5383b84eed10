/*
 * Defers producing a string until ToString is called and invokes the delegate on each call, so the
 * text can change; a null delegate gives an empty string.
 */
using System;

namespace Add.Utilities
{
    public class PredicateString
    {
        private readonly Func<string> _stringPredicate;

        public PredicateString(Func<string> predicate)
        {
            _stringPredicate = predicate;
        }


        public override string ToString()
        {
            if (_stringPredicate != null)
                return _stringPredicate();

            return string.Empty;
        }
    }
}
