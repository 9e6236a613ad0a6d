using System;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// Opens the help for a topic of the plug-in's screens. There is no help file here, so the topic
    /// is named on the command line and kept as the last one asked for.
    /// </summary>
    internal static class HelpHookup
    {
        public static string LastTopic { get; private set; }

        public static void InvokeHelpTopic(string topic)
        {
            LastTopic = topic;
            Console.WriteLine("Help: " + topic);
        }
    }
}
