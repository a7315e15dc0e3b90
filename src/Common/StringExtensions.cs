/*
 * String helpers for quoting, stripping suffixes, splitting command lines, repeating, surrounding,
 * UTF-8 conversion and containment tests. Most are thin wrappers over System.String or LINQ. The
 * composite ones build on each other: SplitCommandLine drives the predicate-based Split and
 * TrimMatchingQuotes, the array form of RemoveTrailing calls the single-fragment form, and
 * WithEnding relies on Right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace deploylib.Common
{
    public static class StringExtensions
    {
        public static string DoubleQuoted(this string s)
        {
            return "\"" + s + "\"";
        }
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        

        /// <summary>
        /// Uses ordinal Contains and stops at the first match; an empty list gives false.
        /// </summary>
        public static bool ContainsAny(this string s, IEnumerable<string> many)
        {
            foreach (var m in many)
            {
                if (s.Contains(m)) return true;
            }

            return false;
        }

        /// <summary>
        /// Removes one occurrence of the fragment from the end of the string if it exists there,
        /// otherwise returns the original string. Does not perform any recursive matching for
        /// a pattern.
        /// </summary>
        public static string RemoveTrailing(this string s, string fragment)
        {
            if (s.EndsWith(fragment))
            {
                int i = s.Length - fragment.Length;
                return s.Substring(0, i);
            }
            return s;
        }

        /// <summary>
        /// Each fragment is tried once, in array order, against the result so far, so order
        /// matters. a.b.c with {.c, .b} gives a, but with {.b, .c} it gives a.b.
        /// </summary>
        public static string RemoveTrailing(this string s, string[] fragments)
        { 
            string build = s;
            foreach (var f in fragments)
            {
                build = RemoveTrailing(build, f);
            }
            return build;
        }

        /// <summary>
        /// Cuts at each character the predicate accepts, drops that character, and always yields at
        /// least one piece. Splitting a,,b on commas gives a, an empty piece and b. The predicate
        /// sees every character once, left to right, which SplitCommandLine depends on.
        /// </summary>
        public static IEnumerable<string> Split(this string str, Func<char, bool> controller)
        {
            int nextPiece = 0;
            for (int c = 0; c < str.Length; c++)
            {
                if (controller(str[c]))
                {
                    yield return str.Substring(nextPiece, c - nextPiece);
                    nextPiece = c + 1;
                }
            }

            yield return str.Substring(nextPiece);
        }

        /// <summary>
        /// The predicate flips inQuotes at each quote before it tests for a space, so spaces inside
        /// quotes do not split. Each piece is then trimmed, one outer quote pair is removed, and
        /// empty pieces are dropped. --name="a b" stays whole, with its quotes, because it does not
        /// start with a quote.
        /// </summary>
        public static IEnumerable<string> SplitCommandLine(this string commandLine)
        {
            var inQuotes = false;

            return commandLine.Split(c =>
            {
                if (c == '\"')
                    inQuotes = !inQuotes;

                return !inQuotes && c == ' ';
            })
                                .Select(arg => arg.Trim().TrimMatchingQuotes('\"'))
                                .Where(arg => !string.IsNullOrEmpty(arg));
        }
        /// <summary>
        /// Removes a single pair, and only when the string is at least 2 long and both ends hold
        /// the quote, so a lone quote character is left as it is.
        /// </summary>
        public static string TrimMatchingQuotes(this string input, char quote)
        {
            if ((input.Length >= 2) &&
                (input[0] == quote) && (input[input.Length - 1] == quote))
                return input.Substring(1, input.Length - 2);

            return input;
        }
        public static bool IsNullOrWhitespace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }
        /// <summary>
        /// A times of 0 gives an empty string. A negative times with a non-empty s makes the
        /// StringBuilder capacity negative, which throws.
        /// </summary>
        public static string Repeat(this string s, int times)
        {
            var build = new StringBuilder(s.Length * times);
            for (int i = 1; i <= times; i++)
            {
                build.Append(s);
            }
            return build.ToString();
        }

        /// <summary>
        /// Surround a string with another string
        /// </summary>
        /// <param name="s">this</param>
        /// <param name="with">used as in format slots</param>
        public static string Surround(this string s, string with)
        {
            // The second argument fills both {1} slots, so x surrounded with * gives *x*.
            return string.Format("{1}{0}{1}", s, with);
        }
        /// <summary>
        /// Surround a string explicitly with a start and end
        /// </summary>
        /// <param name="s">this</param>
        public static string Surround(this string s, string start, string end)
        {
            return start + s + end;
        }

        /// <summary>
        /// The UTF-8 preamble decodes to the single character U+FEFF, so Trim removes any run of it
        /// from both ends before encoding.
        /// </summary>
        public static byte[] ToBytesUtf8(this string s, bool autoBomStrip = true)
        {
            if (autoBomStrip)
            {
                var preamble = Encoding.UTF8.GetPreamble();
                var bom = Encoding.UTF8.GetString(preamble);
                var array = bom.ToCharArray();
                s = s.Trim(array);
            }
            return Encoding.UTF8.GetBytes(s);
        }

        public static byte[] FromBase64(this string s)
        {
            return Convert.FromBase64String(s);
        }

        public static bool ContainsAll(this string s, IEnumerable<string> fragments)
        {
            // An empty list gives true here, while EndsWithAny below gives false on an empty list.
            return fragments.All(s.Contains);
        }

        public static bool EndsWithAny(this string s, IEnumerable<string> fragments)
        {
            return fragments.Any(s.EndsWith);
        }

        public static bool EqualsAny(this string s, 
            IEnumerable<string> fragments, StringComparison comparison = StringComparison.Ordinal)
        {
            return fragments.Any(f => s.Equals(f, comparison));
        }

        /// <summary>
        /// Splits on single spaces and keeps the empty pieces, so runs of spaces survive the join.
        /// Only each word's first letter changes, so hELLO  world becomes HELLO  World.
        /// </summary>
        public static string ToTitleCase(this string text)
        {
            var words = text.Split(new [] {' ' });
            Func<string, string> capitalise = (word) =>
            {
                if (string.IsNullOrWhiteSpace(word)) return word;
                if (word.Length > 1)
                    return
                        char.ToUpper(word[0]).ToString() +
                        new string(word.Skip(1).ToArray());
                return char.ToUpper(word[0]).ToString();
            };
            return String.Join(" ", words.Select(x => capitalise(x)));
        }

        public static string ReplaceAll(this string s, string replacement, params string[] toReplace)
        {
            foreach (var t in toReplace)
            {
                s = s.Replace(t, replacement);
            }
            return s;
        }

        /// <summary>
        /// Appends the shortest tail of ending that makes the string end with it, reusing any
        /// overlap. abc with cde tries abc, then abce, then abcde, and returns abcde. A null str
        /// returns ending.
        /// </summary>
        public static string WithEnding(this string str, string ending)
        {
            if (str == null)
                return ending;

            string ret = str;

            // Check if the string already ends with any of these characters
            for (int i = 0; i <= ending.Length; i++)
            {
                var toCheck = ret + Right(ending, i);

                if (toCheck.EndsWith(ending))
                    return toCheck;
            }

            return ret;
        }
        public static string Right(this string value, int length)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", length,
                                                      "Length is less than zero");
            }

            return (length >= value.Length) ? value : value.Substring(value.Length - length);
        }

        /// <summary>
        ///  A string extension method that returns a substring with ellipsis if the string is longer than the length.
        /// </summary>
        /// <param name="this">The @this to act on.</param>
        /// <param name="length">The length.</param>
        /// <returns>The substring with ellipsis.</returns>
        public static string SubstringWithEllipsis(this string @this, int length)
        {
            // The result can be up to length + 3 characters, because the ellipsis is added after
            // the cut.
            if (@this.Length <= length)
                return @this;
            
            return @this.Substring(0, length) + "...";
        }
    }
}
