/*
 * Converts between a flat character index and a line index in text split on Environment.NewLine.
 * Each line break counts as Environment.NewLine.Length characters.
 */
using System;

namespace WelteTra.Components.FontPropertyEdit
{
    internal static class StringExtension
    {
        /// <summary>
        /// 行開始
        /// </summary>
        public static int GetLineIndexFromCharacterIndex(this string contextStr, int charIndex)
        {
            int lineIndex = -1;

            // charIndex may equal the string length, so the position after the last character is
            // allowed.
            if (charIndex < 0 || contextStr.Length < charIndex)
            {
                throw new ArgumentOutOfRangeException("charIndex");
            }

            // Split always returns at least one element, so lineIndex leaves the loop as 0 or
            // higher.
            string[] lines = contextStr.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            int tempIndex = 0;

            for (int i = 0; i < lines.Length; i++)
            {
                lineIndex = i;

                tempIndex += lines[i].Length;
                // The index just after a line's last character still belongs to that line. With
                // "ab" + "\r\n" + "cd", indexes 0 to 2 give 0, and 3 and 4 give 1.
                if (tempIndex >= charIndex)
                {
                    break;
                }
                tempIndex += Environment.NewLine.Length;
            }

            return lineIndex;
        }

        /// <summary>
        /// 字符
        /// </summary>
        public static int GetCharacterIndexFromLineIndex(this string contextStr, int lineIndex)
        {
            int characterIndex = 0;

            if (lineIndex < 0)
            {
                throw new ArgumentOutOfRangeException("lineIndex");
            }

            string[] lines = contextStr.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            if (lineIndex > lines.Length - 1)
            {
                throw new ArgumentOutOfRangeException("lineIndex");
            }

            lineIndex--;

            while (lineIndex >= 0)
            {
                characterIndex += lines[lineIndex].Length + Environment.NewLine.Length;
                lineIndex--;
            }

            return characterIndex;
        }

    }
}
