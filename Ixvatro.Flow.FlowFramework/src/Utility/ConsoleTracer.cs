/*
 * Writes validation items to the console, one message at a time, colored by severity and wrapped
 * at word boundaries to the console buffer width. The constructor checks once whether a real
 * console is attached. Trace uses that result on each call to choose between the buffer width and
 * no wrapping, then passes the text to the static wrapper, which sets Console.ForegroundColor
 * before writing and restores it afterwards.
 */
using System;
using System.IO;
using System.Text;

using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Flow.FlowFramework.Properties;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public class ConsoleTracer : IValidatorTracer
    {
        bool showDebug;
        readonly bool consoleIsValid;

        /// <summary>
        /// Moving the cursor to column 0 of its own row changes nothing visible, but it throws
        /// IOException when no console is attached, for example when output is redirected, so it
        /// works as the probe for consoleIsValid.
        /// </summary>
        public ConsoleTracer()
        {
            try
            {
                Console.SetCursorPosition(0, Console.CursorTop);
                consoleIsValid = true;
            }
            catch (IOException)
            {
                consoleIsValid = false;
            }
        }

        public void TraceAll(ValidationReporter validationReporter)
        {
            foreach (var item in validationReporter.ValidationItems)
            {
                Trace(item);
            }
        }

        /// <summary>
        /// The width is read on every call, so a resized console is honoured. Fatal and Error print
        /// red and Warning yellow. Debug is dropped unless showDebug is set, and any other severity
        /// keeps the current color.
        /// </summary>
        public void Trace(ValidationItem item)
        {
            // int.MaxValue keeps every message on one line.
            // A console that reports no width (Mono with redirected output) counts as none.
            var width = consoleIsValid && Console.BufferWidth > 0 ? Console.BufferWidth : int.MaxValue;

            var color = Console.ForegroundColor;
            switch (item.Severity)
            {
                case Severity.Fatal:
                    color = ConsoleColor.Red;
                    break;
                case Severity.Error:
                    color = ConsoleColor.Red;
                    break;
                case Severity.Warning:
                    color = ConsoleColor.Yellow;
                    break;
                case Severity.Debug:
                    if (!showDebug)
                    {
                        return;
                    }
                    break;
            }

            WriteWithWordLineBreaks(item.ToString(), Console.Out, width, color);
        }

        /// <summary>
        /// Splits on single spaces and keeps adding words while word length plus buffered length is
        /// below lineWidth, so the line, including the separating space, never exceeds lineWidth.
        /// With width 20 and "alpha beta gamma delta epsilon", "alpha beta gamma" is 16 long and
        /// adding "delta" would make 21. That line is written and "     delta epsilon" (18)
        /// follows. A word wider than the limit still gets a line to itself.
        /// </summary>
        static void WriteWithWordLineBreaks(string message, TextWriter textWriter, int lineWidth, ConsoleColor color)
        {
            var originalColor = Console.ForegroundColor;
            Console.ForegroundColor = color;

            const string multilineIndent = "     ";

            var split = message.Split(' ');
            var sb = new StringBuilder();

            var firstLine = true;
            var skipFirstSpace = true;
            foreach (var word in split)
            {
                if (word.Length + sb.Length < lineWidth)
                {
                    if (skipFirstSpace)
                    {
                        skipFirstSpace = false;
                    }
                    else
                    {
                        sb.Append(" ");
                    }
                    sb.Append(word);
                }
                else
                {
                    // We can't append any more on this line because the buffer width would be exceeded
                    if (sb.Length > 0)
                    {
                        // A line exactly as wide as the buffer is written without a newline,
                        // because the console cursor already moves to the next row after the last
                        // column. WriteLine would add a blank row.
                        if (sb.Length == lineWidth)
                        {
                            textWriter.Write(sb);
                        }
                        else
                        {
                            textWriter.WriteLine(sb);
                        }
                        // Only lines after one has actually been written get the five-space
                        // indent, so an oversized first word starts unindented.
                        firstLine = false;
                    }

                    // Clear the buffer and place the current token on the new line
                    sb = new StringBuilder(firstLine ? word : multilineIndent + word);
                }
            }

            // Flushes the last partial line, which the loop never writes itself.
            if (sb.Length > 0)
            {
                textWriter.WriteLine(sb);
            }

            Console.ForegroundColor = originalColor;
        }
    }
}
