/*
 * Reports whether every character of a string appears in Data.LEGAL_CHARS; an empty string passes.
 */
using System;

namespace Launcher
{
    class Check
    {
        public static bool IsLegalQuery(string str_text)
        {
            bool result = true;
            char[] anyOf = Data.LEGAL_CHARS.ToCharArray();
            for (int i = 0; i < str_text.Length; i++)
            {
                // Searching backward from i with count 1 tests only the character at i.
                if (str_text.LastIndexOfAny(anyOf, i, 1) < 0)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
}
