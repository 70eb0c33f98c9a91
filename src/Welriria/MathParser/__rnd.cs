/*
 * Returns a random double in [0, 1) from a Random created on first call.
 */
using System;

namespace Welriria.MathParser
{
    internal class __rnd : ZeroParameterFunc
	{
		private Random random;
        public override System.IConvertible Run(IParameter[] p)
		{
			// The lock makes lazy creation and NextDouble calls run one at a time across threads.
			lock(this)
			{
				if(random == null)
				{
					random = new Random();
				}
				return random.NextDouble();
			}
		}
	}
}
