// Host stand-in: RAPID symbol addresses ("RAPID/<task>/<module>/<name>") and symbols.
using System;

namespace RobotStudio.Services.Rapid
{

    public class RapidUrl
    {
        public RapidUrl(string url)
        {
            Url = url ?? string.Empty;
            string[] parts = Url.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            Root = parts.Length > 0 ? parts[0] : string.Empty;
            TaskName = parts.Length > 1 ? parts[1] : string.Empty;
            ModuleName = parts.Length > 2 ? parts[2] : string.Empty;
            Name = parts.Length > 3 ? parts[3] : string.Empty;
        }

        public RapidUrl(string root, string taskName, string moduleName, string name)
            : this(string.Join("/", root, taskName, moduleName, name))
        {
        }

        public string Url { get; }
        public string Root { get; }
        public string TaskName { get; }
        public string ModuleName { get; }
        public string Name { get; }

        public override string ToString() => Url;
    }

    public class RapidSymbol
    {
        public RapidSymbol(string name, string url, string scopeUrl)
        {
            Name = name;
            Url = url;
            ScopeUrl = scopeUrl;
        }

        public string Name { get; }

        /// <summary>The symbol's own address, e.g. "RAPID/T_ROB1/Module1/p10".</summary>
        public string Url { get; }

        /// <summary>The address of the scope the symbol is declared in, e.g. "RAPID/T_ROB1/Module1".</summary>
        public string ScopeUrl { get; }
    }

    public class RapidSymbolDataDeclaration : RapidSymbol
    {
        public RapidSymbolDataDeclaration(string name, string url, string scopeUrl, string dataType)
            : base(name, url, scopeUrl)
        {
            DataType = dataType;
        }

        public string DataType { get; }
    }

    public class RapidSymbolProcedure : RapidSymbol
    {
        public RapidSymbolProcedure(string name, string url, string scopeUrl)
            : base(name, url, scopeUrl)
        {
        }
    }
}
