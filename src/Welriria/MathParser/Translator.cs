/*
 * Looks up message strings by key and formats them with one or two arguments, falling back to the
 * key itself when no message is found.
 */
using System;
using System.Collections.Generic;

namespace Welriria.MathParser
{
	/// <summary>
	/// Responsible for getting translated error messages.
	/// </summary>
	internal class Translator
	{
		public Dictionary<string, string> res;

        public Translator(Dictionary<string, string> strings)
		{
			res = strings;
		}

		public string getMessage(string key)
		{
			// A missing key makes the indexer throw; the catch turns that, like a null entry, into
			// the key.
			try
			{
				string message = res[key];
				if (message == null) message = key;
				return message;
			}
			catch (Exception)
			{
				return key;
			}
		}

		public string getMessage(string key, string param)
		{
			string message = getMessage(key);
			// On fallback the key itself becomes the format string.
			return string.Format(message, param);
		}
		public string getMessage(string key, string param0, string param1)
		{
			string message = getMessage(key);
			return string.Format(message, param0, param1);
		}
	}
}
