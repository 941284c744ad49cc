using System;
using System.IO;
using System.Text;

namespace BansheeMod.Modules
{
    public static class Language
    {
        private static readonly StringBuilder tokensOutput = new StringBuilder();

        /// <summary>Registers the text with the game's language and keeps it for PrintOutput.</summary>
        public static void Add(string token, string text)
        {
            R2API.LanguageAPI.Add(token, text);
            tokensOutput.AppendLine("\"" + token + "\" : \"" + text.Replace(Environment.NewLine, "\\n").Replace("\"", "\\\"") + "\",");
        }

        /// <summary>Writes the tokens added since the last print to the file beside the plug-in.</summary>
        public static void PrintOutput(string fileName)
        {
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(BansheePlugin.instance.Info.Location), fileName), "{\n" + tokensOutput + "}\n");
            tokensOutput.Clear();
        }
    }
}
