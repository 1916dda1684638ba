// Stand-in for the SPSS .NET library: reads and writes uncompressed, little-endian SPSS system (.sav) files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Spss
{
    /// <summary>
    /// Writes a document's dictionary and cases to an uncompressed .sav file on Close and reads
    /// them back on Open. Variables are stored under the short names V1, V2 and so on, with a
    /// long-name record that maps them back, and each value takes raw 8-byte segments. Unlike the
    /// SPSS library, it writes no machine-integer, machine-float or encoding record, and it cannot
    /// read compressed files.
    /// </summary>
    internal static class SavFile
    {
        /// <summary> The value that stands for system-missing in a case. </summary>
        private const double SystemMissing = -double.MaxValue;
        private static readonly Encoding Text = Encoding.Latin1;

        internal static void Write(string filename, SpssDataDocument document)
        {
            List<SpssVariable> variables = document.Variables;
            using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
            {
                int segments = 0;
                variables.ForEach(variable => segments += variable.Segments);
                DateTime now = DateTime.Now;
                WriteText(writer, "$FL2", 4);
                WriteText(writer, "@(#) SPSS DATA FILE SpssToCSharp", 60);
                writer.Write(2);
                writer.Write(segments);
                writer.Write(0);
                writer.Write(0);
                writer.Write(document.Cases.Count);
                writer.Write(100.0);
                WriteText(writer, now.ToString("dd MMM yy", CultureInfo.InvariantCulture), 9);
                WriteText(writer, now.ToString("HH:mm:ss", CultureInfo.InvariantCulture), 8);
                WriteText(writer, "", 64);
                writer.Write(new byte[3]);

                List<string> longNames = new List<string>();
                for (int i = 0; i < variables.Count; i++)
                {
                    WriteVariable(writer, variables[i], "V" + (i + 1));
                    longNames.Add("V" + (i + 1) + "=" + variables[i].Name);
                }

                int position = 1;
                foreach (SpssVariable variable in variables)
                {
                    SpssNumericVariable numeric = variable as SpssNumericVariable;
                    // Value labels of string variables are never written, unlike the SPSS library,
                    // which stores them as well.
                    if (numeric != null && numeric.ValueLabels.Count > 0)
                    {
                        writer.Write(3);
                        writer.Write(numeric.ValueLabels.Count);
                        foreach (KeyValuePair<double, string> valueLabel in numeric.ValueLabels)
                        {
                            int length = Text.GetByteCount(valueLabel.Value);
                            writer.Write(valueLabel.Key);
                            writer.Write((byte)length);
                            WriteText(writer, valueLabel.Value, (length + 8) / 8 * 8 - 1);
                        }
                        writer.Write(4);
                        writer.Write(1);
                        writer.Write(position);
                    }
                    position += variable.Segments;
                }

                writer.Write(7);
                writer.Write(11);
                writer.Write(4);
                writer.Write(3 * variables.Count);
                foreach (SpssVariable variable in variables)
                {
                    writer.Write((int)variable.MeasurementLevel);
                    writer.Write(variable.ColumnWidth);
                    writer.Write((int)variable.Alignment);
                }

                byte[] longNameBytes = Text.GetBytes(string.Join("\t", longNames));
                writer.Write(7);
                writer.Write(13);
                writer.Write(1);
                writer.Write(longNameBytes.Length);
                writer.Write(longNameBytes);

                writer.Write(999);
                writer.Write(0);

                foreach (SpssCase row in document.Cases)
                {
                    for (int i = 0; i < variables.Count; i++)
                    {
                        if (variables[i] is SpssStringVariable)
                        {
                            WriteText(writer, (string)row[i] ?? "", variables[i].Segments * 8);
                        }
                        else
                        {
                            writer.Write(row[i] == null ? SystemMissing : (double)row[i]);
                        }
                    }
                }
            }
        }

        /// <summary> Writes the record of a variable, and one more record for each further segment of a string. </summary>
        private static void WriteVariable(BinaryWriter writer, SpssVariable variable, string shortName)
        {
            SpssStringVariable stringVariable = variable as SpssStringVariable;
            SpssNumericVariable numeric = variable as SpssNumericVariable;
            bool hasLabel = !string.IsNullOrEmpty(variable.Label);
            writer.Write(2);
            writer.Write(stringVariable == null ? 0 : stringVariable.Length);
            writer.Write(hasLabel ? 1 : 0);
            // The missing-values count is always zero, so a numeric variable's MissingValueFormat
            // is ignored, unlike the SPSS library, which writes the missing values the variable
            // declares.
            writer.Write(0);
            if (stringVariable != null)
            {
                writer.Write(Format(FormatTypeCode.SPSS_FMT_A, stringVariable.Length, 0));
                writer.Write(Format(FormatTypeCode.SPSS_FMT_A, stringVariable.Length, 0));
            }
            else
            {
                writer.Write(Format(numeric.PrintFormat, numeric.PrintWidth, numeric.PrintDecimal));
                writer.Write(Format(numeric.WriteFormat, numeric.WriteWidth, numeric.WriteDecimal));
            }
            WriteText(writer, shortName, 8);
            if (hasLabel)
            {
                int length = Text.GetByteCount(variable.Label);
                writer.Write(length);
                WriteText(writer, variable.Label, (length + 3) / 4 * 4);
            }
            for (int segment = 1; segment < variable.Segments; segment++)
            {
                writer.Write(2);
                writer.Write(-1);
                writer.Write(new byte[16]);
                WriteText(writer, "", 8);
            }
        }

        private static int Format(FormatTypeCode type, int width, int decimals)
        {
            return ((int)type << 16) | (width << 8) | decimals;
        }

        /// <summary> Writes the text in exactly size bytes, cut or padded with spaces. </summary>
        private static void WriteText(BinaryWriter writer, string text, int size)
        {
            byte[] bytes = Text.GetBytes(text.PadRight(size));
            writer.Write(bytes, 0, size);
        }

        internal static void Read(string filename, SpssDataDocument document)
        {
            List<SpssVariable> variables = document.Variables;
            // The variable that starts at each segment of a case, null for the further segments of a string.
            List<SpssVariable> segments = new List<SpssVariable>();
            Dictionary<string, string> longNames = new Dictionary<string, string>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
            {
                reader.ReadBytes(176);
                int recordType;
                // Document records, missing values and every subtype-7 record other than the
                // display and long-name records are skipped and dropped, unlike the SPSS library,
                // which reads them.
                while ((recordType = reader.ReadInt32()) != 999)
                {
                    if (recordType == 2)
                    {
                        ReadVariable(reader, variables, segments);
                    }
                    else if (recordType == 3)
                    {
                        ReadValueLabels(reader, segments);
                    }
                    else if (recordType == 6)
                    {
                        reader.ReadBytes(reader.ReadInt32() * 80);
                    }
                    else if (recordType == 7)
                    {
                        int subtype = reader.ReadInt32();
                        int size = reader.ReadInt32() * reader.ReadInt32();
                        if (subtype == 11)
                        {
                            foreach (SpssVariable variable in variables)
                            {
                                variable.MeasurementLevel = (MeasurementLevelCode)reader.ReadInt32();
                                variable.ColumnWidth = reader.ReadInt32();
                                variable.Alignment = (AlignmentCode)reader.ReadInt32();
                            }
                        }
                        else if (subtype == 13)
                        {
                            foreach (string pair in ReadText(reader, size).Split('\t'))
                            {
                                string[] names = pair.Split('=');
                                longNames[names[0]] = names[1];
                            }
                        }
                        else
                        {
                            reader.ReadBytes(size);
                        }
                    }
                }
                reader.ReadInt32();
                foreach (SpssVariable variable in variables)
                {
                    string longName;
                    if (longNames.TryGetValue(variable.Name, out longName))
                    {
                        variable.Name = longName;
                    }
                }

                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    SpssCase row = document.Cases.New();
                    for (int i = 0; i < variables.Count; i++)
                    {
                        if (variables[i] is SpssStringVariable)
                        {
                            row[i] = ReadText(reader, variables[i].Segments * 8);
                        }
                        else
                        {
                            double value = reader.ReadDouble();
                            row[i] = value == SystemMissing ? null : (object)value;
                        }
                    }
                    document.Cases.Add(row);
                }
            }
        }

        /// <summary> Reads the rest of a variable record; a further segment of a string adds no variable. </summary>
        private static void ReadVariable(BinaryReader reader, List<SpssVariable> variables, List<SpssVariable> segments)
        {
            int type = reader.ReadInt32();
            bool hasLabel = reader.ReadInt32() == 1;
            int missingValues = reader.ReadInt32();
            int printFormat = reader.ReadInt32();
            int writeFormat = reader.ReadInt32();
            string shortName = ReadText(reader, 8).TrimEnd();
            string label = null;
            if (hasLabel)
            {
                int length = reader.ReadInt32();
                label = ReadText(reader, (length + 3) / 4 * 4).Substring(0, length);
            }
            reader.ReadBytes(Math.Abs(missingValues) * 8);
            if (type == -1)
            {
                segments.Add(null);
                return;
            }

            SpssVariable variable;
            if (type == 0)
            {
                variable = new SpssNumericVariable()
                {
                    PrintFormat = (FormatTypeCode)(printFormat >> 16),
                    PrintWidth = (printFormat >> 8) & 0xFF,
                    PrintDecimal = printFormat & 0xFF,
                    WriteFormat = (FormatTypeCode)(writeFormat >> 16),
                    WriteWidth = (writeFormat >> 8) & 0xFF,
                    WriteDecimal = writeFormat & 0xFF
                };
            }
            else
            {
                variable = new SpssStringVariable() { Length = type };
            }
            variable.Name = shortName;
            variable.Label = label;
            variables.Add(variable);
            segments.Add(variable);
        }

        /// <summary> Reads a value label record and the record after it that names its variables. </summary>
        private static void ReadValueLabels(BinaryReader reader, List<SpssVariable> segments)
        {
            Dictionary<double, string> valueLabels = new Dictionary<double, string>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                double value = reader.ReadDouble();
                int length = reader.ReadByte();
                valueLabels[value] = ReadText(reader, (length + 8) / 8 * 8 - 1).Substring(0, length);
            }
            reader.ReadInt32();
            int variableCount = reader.ReadInt32();
            for (int i = 0; i < variableCount; i++)
            {
                // Labels are attached only to numeric variables; labels naming a string variable
                // are read and dropped, unlike the SPSS library.
                SpssNumericVariable numeric = segments[reader.ReadInt32() - 1] as SpssNumericVariable;
                foreach (KeyValuePair<double, string> valueLabel in valueLabels)
                {
                    numeric?.ValueLabels.Add(valueLabel);
                }
            }
        }

        private static string ReadText(BinaryReader reader, int size)
        {
            return Text.GetString(reader.ReadBytes(size));
        }
    }
}
