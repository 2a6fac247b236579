/*
 * Extension helpers that append a trailing separator to a path or URL only when its last character
 * is not already one.
 */
using System;
using System.IO;

namespace AutoUpdate.Util
{
    /// <summary>
    /// Classe de extensão de validação e formatação de strings
    /// </summary>
    public static class StringExtensions
    {
        public static string AddBs(this string value)
        {
            // Reads the last character, so value must be non-empty; on Windows C:\App becomes
            // C:\App\, while C:\App\ is returned unchanged.
            if (value[value.Length - 1].Equals(Path.DirectorySeparatorChar))
            {
                return value;
            }
            else
            {
                return value + Path.DirectorySeparatorChar;
            }

        }
        public static string AddBsLinkWeb(this string value)
        {
            if (value[value.Length - 1].Equals('/'))
            {
                return value;
            }
            else
            {
                return value + "/";
            }
        }
    }
}
