// Replacement for the parts of Emgu CV that the library calls (Emgu CV is served by no registry
// here): a small dialog that asks for the arguments of a method.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Emgu.CV.Reflection;
using Emgu.CV.Structure;

namespace Emgu.CV.UI
{
    public static class ParameterPrompter
    {
        /// <summary>
        /// Asks for a type for each generic argument, then a value for each parameter; gives them
        /// in that order, or null when the dialog is cancelled.
        /// </summary>
        public static object[] PromptForParameters(MethodInfo method, object[] defaults)
        {
            Type[] generics = method.IsGenericMethodDefinition ? method.GetGenericArguments() : new Type[0];
            ParameterInfo[] parameters = method.GetParameters();
            if (generics.Length + parameters.Length == 0)
                return new object[0];

            using (Form form = new Form { Text = method.Name, FormBorderStyle = FormBorderStyle.FixedDialog, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
            {
                TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
                List<Control> inputs = new List<Control>();
                for (int i = 0; i < generics.Length; i++)
                {
                    ComboBox box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
                    box.Items.AddRange(GenericParameter.Choices(generics[i]));
                    Type old = (defaults?[i] as GenericParameter)?.SelectedType;
                    box.SelectedItem = old ?? box.Items[0];
                    AddRow(table, generics[i].Name, box, inputs);
                }
                for (int i = 0; i < parameters.Length; i++)
                {
                    object old = defaults != null ? defaults[generics.Length + i] : parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                    AddRow(table, parameters[i].Name + " (" + parameters[i].ParameterType.Name + ")", new TextBox { Text = Format(old), Width = 160 }, inputs);
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                table.Controls.Add(ok);
                table.Controls.Add(cancel);
                form.Controls.Add(table);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                while (form.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        object[] result = new object[inputs.Count];
                        for (int i = 0; i < generics.Length; i++)
                            result[i] = new GenericParameter((Type)((ComboBox)inputs[i]).SelectedItem);
                        for (int i = 0; i < parameters.Length; i++)
                            result[generics.Length + i] = Parse(inputs[generics.Length + i].Text, parameters[i].ParameterType);
                        return result;
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
                return null;
            }
        }

        private static void AddRow(TableLayoutPanel table, string name, Control input, List<Control> inputs)
        {
            table.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(input);
            inputs.Add(input);
        }

        private static string Format(object value)
        {
            if (value is MCvScalar s)
                return string.Join(",", new[] { s.V0, s.V1, s.V2, s.V3 }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a value of the type: an MCvScalar as up to four comma separated numbers.</summary>
        private static object Parse(string text, Type type)
        {
            if (type == typeof(MCvScalar))
            {
                double[] v = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).Concat(new double[4]).ToArray();
                return new MCvScalar(v[0], v[1], v[2], v[3]);
            }
            if (type.IsEnum)
                return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
