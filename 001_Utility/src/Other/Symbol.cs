/*
 * Returns s with every single quote replaced by a back-quote; a null s throws.
 */
using System;

namespace Utility.Other
{
    public abstract class Symbol
    {
        public static string Comma(string s)
        {
            return s.Replace('\'','`');
        }
    }
}
