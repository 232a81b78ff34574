// Host stand-in: the modelling user interface (library configuration dialog, modelling tools).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ABB.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal.Forms;

namespace RobotStudio.UI.Modeling
{

    public static class Setup
    {
        /// <summary>Puts the modelling tool commands on a browser's tool strip.</summary>
        public static void RegisterTools(ToolHostControl ctl)
        {
            ctl.AddTool(CommandBarButton.FromID("ModelingTools"));
        }
    }

    /// <summary>
    /// Lets the user pick one variant of a library type (a LibraryType element: Variant children
    /// hold ';'-separated files relative to its "path" attribute, Attribute children name a value
    /// to choose from their Value children or ';'-separated text).
    /// </summary>
    public class LibraryConfig : Form
    {
        private readonly XmlElement _type;
        private readonly ListBox _variants = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly Dictionary<string, ComboBox> _attributes = new Dictionary<string, ComboBox>();

        public LibraryConfig(XmlElement type)
        {
            _type = type;
            Text = type?.GetAttribute("caption") ?? string.Empty;
            Size = new System.Drawing.Size(360, 320);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            if (type != null)
            {
                foreach (XmlElement v in type.SelectNodes("Variant"))
                    _variants.Items.Add(VariantCaption(v));
                foreach (XmlElement a in type.SelectNodes("Attribute"))
                {
                    string name = a.GetAttribute("name");
                    var values = a.SelectNodes("Value").Cast<XmlElement>().Select(x => x.InnerText).ToList();
                    if (values.Count == 0)
                        values = a.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                    var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
                    combo.Items.AddRange(values.ToArray());
                    string def = a.GetAttribute("default");
                    combo.SelectedIndex = combo.Items.Count == 0 ? -1 : Math.Max(0, values.IndexOf(def));
                    table.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
                    table.Controls.Add(combo);
                    _attributes[name] = combo;
                }
            }
            if (_variants.Items.Count > 0)
                _variants.SelectedIndex = 0;
            table.Controls.Add(new Label { Text = "Variant", AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(_variants);
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(table);
            Controls.Add(buttons);
        }

        private static string VariantCaption(XmlElement v)
        {
            string caption = v.GetAttribute("caption");
            if (string.IsNullOrEmpty(caption)) caption = v.GetAttribute("name");
            return string.IsNullOrEmpty(caption) ? v.InnerText : caption;
        }

        /// <summary>The existing files of the chosen variant.</summary>
        public string[] FilePaths
        {
            get
            {
                if (_type == null || _variants.SelectedIndex < 0)
                    return new string[0];
                string folder = _type.GetAttribute("path");
                var variant = (XmlElement)_type.SelectNodes("Variant")[_variants.SelectedIndex];
                return variant.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(f => Path.Combine(folder, f.Trim()))
                    .Where(File.Exists)
                    .ToArray();
            }
        }

        /// <summary>The chosen value of each attribute, by attribute name.</summary>
        public IDictionary<string, string> Replacements
        {
            get { return _attributes.Where(a => a.Value.SelectedItem != null).ToDictionary(a => a.Key, a => (string)a.Value.SelectedItem); }
        }
    }
}
