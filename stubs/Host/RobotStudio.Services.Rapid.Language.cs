// Host stand-in: RAPID language helpers (names, argument lists, the symbol under the editor caret).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.Services.Rapid;

namespace RobotStudio.Services.Rapid.Language
{

    public static class RapidLanguageUtils
    {
        private static readonly string[] ReservedWords =
        {
            "ALIAS", "AND", "BACKWARD", "CASE", "CONNECT", "CONST", "DEFAULT", "DIV", "DO", "ELSE", "ELSEIF", "ENDFOR",
            "ENDFUNC", "ENDIF", "ENDMODULE", "ENDPROC", "ENDRECORD", "ENDTEST", "ENDTRAP", "ENDWHILE", "ERROR", "EXIT",
            "FALSE", "FOR", "FROM", "FUNC", "GOTO", "IF", "INOUT", "LOCAL", "MOD", "MODULE", "NOSTEPIN", "NOT", "NOVIEW",
            "OR", "PERS", "PROC", "RAISE", "READONLY", "RECORD", "RETRY", "RETURN", "STEP", "SYSMODULE", "TASK", "TEST",
            "THEN", "TO", "TRAP", "TRUE", "TRYNEXT", "UNDO", "VAR", "VIEWONLY", "WHILE", "WITH", "XOR",
        };

        /// <summary>A letter, then letters, digits or '_', at most 32 characters, and no reserved word.</summary>
        public static bool IsValidRapidName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 32)
                return false;
            if (!Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]*$"))
                return false;
            return !ReservedWords.Contains(name.ToUpperInvariant());
        }
    }

    public static class ArgumentListFormatter
    {
        /// <summary>The instruction's arguments as RAPID writes them, e.g. "p10,v1000,z50,tool0\WObj:=wobj0".</summary>
        public static string GetFormattedArgumentList(RsInstruction instruction, object options)
        {
            var sb = new System.Text.StringBuilder();
            foreach (RsInstructionArgument arg in instruction.InstructionArguments)
            {
                string name = arg.Name ?? string.Empty;
                if (name.StartsWith("\\"))
                    sb.Append(name).Append(string.IsNullOrEmpty(arg.Value) ? string.Empty : ":=" + arg.Value);
                else if (!string.IsNullOrEmpty(arg.Value))
                    sb.Append(sb.Length > 0 ? "," : string.Empty).Append(arg.Value);
            }
            return sb.ToString();
        }
    }

    /// <summary>What the RAPID editor's caret is on.</summary>
    public class RapidCodeContext
    {
        private RapidCodeContext(string word, RapidSymbol symbol)
        {
            Word = word;
            Symbol = symbol;
        }

        /// <summary>The identifier under the caret.</summary>
        public string Word { get; }

        /// <summary>The declaration the identifier resolves to in the editor's module; null if none.</summary>
        public RapidSymbol Symbol { get; }

        /// <summary>The context at the editor's caret; the editor's Tag holds the scope URL of the module shown ("RAPID/&lt;task&gt;/&lt;module&gt;").</summary>
        public static RapidCodeContext Create(System.Windows.Forms.RichTextBox editor)
        {
            if (editor == null)
                return null;
            return Create(editor.Text, editor.SelectionStart, editor.Tag as string);
        }

        /// <summary>Resolves the identifier under the caret against the declarations in the module text.</summary>
        public static RapidCodeContext Create(string moduleText, int caretOffset, string scopeUrl)
        {
            if (string.IsNullOrEmpty(moduleText) || caretOffset < 0 || caretOffset > moduleText.Length)
                return null;
            int start = caretOffset, end = caretOffset;
            while (start > 0 && IsNameChar(moduleText[start - 1])) start--;
            while (end < moduleText.Length && IsNameChar(moduleText[end])) end++;
            if (end == start)
                return null;
            string word = moduleText.Substring(start, end - start);

            var module = Regex.Match(moduleText, @"^\s*MODULE\s+(\w+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var scope = new RapidUrl(scopeUrl ?? string.Empty);
            string moduleName = module.Success ? module.Groups[1].Value : scope.ModuleName;
            string scopeOfSymbol = string.Join("/", scope.Root, scope.TaskName, moduleName);
            string url = scopeOfSymbol + "/" + word;
            string w = Regex.Escape(word);

            RapidSymbol symbol = null;
            var data = Regex.Match(moduleText, @"^\s*(?:LOCAL\s+|TASK\s+)?(?:VAR|PERS|CONST)\s+(\w+)\s+" + w + @"\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (data.Success)
            {
                symbol = new RapidSymbolDataDeclaration(word, url, scopeOfSymbol, data.Groups[1].Value);
            }
            else if (Regex.IsMatch(moduleText, @"^\s*(?:LOCAL\s+)?(?:PROC|TRAP|FUNC\s+\w+)\s+" + w + @"\b", RegexOptions.IgnoreCase | RegexOptions.Multiline))
            {
                symbol = new RapidSymbolProcedure(word, url, scopeOfSymbol);
            }
            return new RapidCodeContext(word, symbol);
        }

        private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
