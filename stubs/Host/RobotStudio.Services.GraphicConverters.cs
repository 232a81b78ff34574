// Host stand-in: registry of the geometry converters (import/export by file extension).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.Services.GraphicConverters
{

    public class GraphicConverterService
    {
        private readonly List<GraphicConverter> _converters = new List<GraphicConverter>();
        private bool _builtInAdded;

        public void Register(GraphicConverter converter)
        {
            if (!_converters.Contains(converter))
                _converters.Add(converter);
        }

        public IEnumerable<GraphicConverter> GetConverters()
        {
            if (!_builtInAdded)
            {
                _builtInAdded = true;
                foreach (var converter in BuiltInConverters())
                    Register(converter);
            }
            return _converters.ToArray();
        }

        /// <summary>The converter that handles the file's extension in the asked direction; null if none does.</summary>
        public GraphicConverter GetConverter(string fileName, bool forImport, bool forExport)
        {
            string ext = Path.GetExtension(fileName ?? string.Empty);
            return GetConverters().FirstOrDefault(c =>
                (!forImport || SupportsImport(c)) &&
                (!forExport || SupportsExport(c)) &&
                ExtensionsOf(c).Any(e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>The extensions (with the dot) that some converter can import.</summary>
        public IEnumerable<string> GetExtensions()
        {
            return GetConverters().Where(SupportsImport).SelectMany(ExtensionsOf).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public void Export(ProjectObject obj, string fileName, GraphicExportSettings settings)
        {
            var converter = GetConverter(fileName, false, true);
            if (converter == null)
                throw new NotSupportedException("No converter exports " + Path.GetExtension(fileName));
            ExportWith(converter, obj, fileName, settings);
        }

        private static IEnumerable<GraphicConverter> BuiltInConverters() => GraphicConverter.BuiltIn;

        private static IEnumerable<string> ExtensionsOf(GraphicConverter converter) => converter.Extensions ?? new string[0];

        private static bool SupportsImport(GraphicConverter converter) => converter.SupportsImport;

        private static bool SupportsExport(GraphicConverter converter) => converter.SupportsExport;

        private static void ExportWith(GraphicConverter converter, ProjectObject obj, string fileName, GraphicExportSettings settings)
        {
            converter.Export(obj, fileName, settings);
        }
    }
}
