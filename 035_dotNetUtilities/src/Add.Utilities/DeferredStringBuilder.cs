/*
 * Wraps a string-producing delegate so the string is built only when ToString is called, and
 * rebuilt on every call.
 */
using System;

namespace Add.Utilities
{
	public class DeferredStringBuilder
	{
		/// <summary>
		/// Defines the method which builds the string.
		/// </summary>
		public delegate string StringBuilderFunc();

		private readonly StringBuilderFunc _func;

		public static DeferredStringBuilder Build(StringBuilderFunc func)
		{
			return new DeferredStringBuilder(func);
		}

		public DeferredStringBuilder(StringBuilderFunc func)
		{
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}

			_func = func;
		}

		public override string ToString()
		{
			return _func();
		}
	}
}
