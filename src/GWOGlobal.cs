/*
 * Reports an error as one "title: message" line on standard error.
 */
using System;

namespace ValleRio
{
    public class GWOGlobal
    {
        public static void error(string message, string title)
        {
            Console.Error.WriteLine(title + ": " + message);
        }
    }
}
