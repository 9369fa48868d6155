// Stand-in for the preview renderer's project files. A project (.lsproj) is this stand-in's own
// plain XML of the whole model: every value is stored under its property's name, so what
// Save writes, Load reads back. A Photoshop file is read for its layers' names alone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Components.LiveSet.Preview.CLR
{
    internal static class ProjectFile
    {
        public static XElement Write(List<VSEAngle> angles, LayerGroup layers)
        {
            return new XElement("project",
                angles.Select(angle => Values(angle, angle.CameraKeyframes.Select(Values), angle.LensFlares.Select(Values))),
                new XElement("layers", WriteLayer(layers)));
        }

        public static void Read(XElement project, List<VSEAngle> angles, out LayerGroup layers)
        {
            foreach (XElement element in project.Elements("VSEAngle"))
            {
                var angle = Read<VSEAngle>(element);
                angle.CameraKeyframes.AddRange(element.Elements("PositionKey").Select(Read<PositionKey>));
                angle.LensFlares.AddRange(element.Elements("FlareLayer").Select(Read<FlareLayer>));
                angles.Add(angle);
            }
            XElement root = project.Element("layers")?.Elements().FirstOrDefault();
            if (root == null) throw new InvalidDataException("The project has no layers.");
            layers = (LayerGroup)ReadLayer(root);
        }

        private static XElement WriteLayer(Layer layer)
        {
            var group = layer as LayerGroup;
            return group == null ? Values(layer) : Values(layer,
                new XAttribute("usedangles", string.Join(",", group.usedangles.Select(used => used ? "1" : "0"))),
                group.Layers.Select(WriteLayer));
        }

        private static Layer ReadLayer(XElement element)
        {
            Type type = typeof(Layer).Assembly.GetType(typeof(Layer).Namespace + "." + element.Name.LocalName);
            if (type == null || !typeof(Layer).IsAssignableFrom(type)) throw new InvalidDataException("Unknown layer " + element.Name.LocalName);
            var layer = (Layer)Read(element, type);
            if (layer is LayerGroup group)
            {
                string used = (string)element.Attribute("usedangles") ?? string.Empty;
                group.usedangles.AddRange(used.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(flag => flag == "1"));
                group.Layers.AddRange(element.Elements().Select(ReadLayer));
            }
            return layer;
        }

        /// <summary>
        /// The element named after the object's type, with each of its plain values as an
        /// attribute, and the content given.
        /// </summary>
        private static XElement Values(ModelObject model, params object[] content)
        {
            return new XElement(model.GetType().Name, Plain(model.GetType())
                .Select(p => new XAttribute(p.Name, Text(p.GetValue(model)))), content);
        }

        private static string Text(object value)
        {
            return value is double number ? number.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static XElement Values(ModelObject model)
        {
            return Values(model, new object[0]);
        }

        private static T Read<T>(XElement element) where T : ModelObject
        {
            return (T)Read(element, typeof(T));
        }

        private static ModelObject Read(XElement element, Type type)
        {
            var model = (ModelObject)Activator.CreateInstance(type);
            foreach (PropertyInfo property in Plain(type))
            {
                XAttribute value = element.Attribute(property.Name);
                if (value != null) property.SetValue(model, Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return model;
        }

        private static IEnumerable<PropertyInfo> Plain(Type type)
        {
            return type.GetProperties().Where(p => p.CanWrite && p.GetSetMethod() != null &&
                (p.PropertyType == typeof(string) || p.PropertyType == typeof(bool) || p.PropertyType == typeof(int) || p.PropertyType == typeof(double)));
        }

        /// <summary>
        /// The names of a Photoshop file's layers, bottom first, as its layer records give them
        /// (the Unicode name where a record has one); group end markers are passed over.
        /// </summary>
        public static List<string> PhotoshopLayerNames(string path)
        {
            using (var reader = new BigEndianReader(File.OpenRead(path)))
            {
                if (reader.Ascii(4) != "8BPS" || reader.UInt16() != 1) throw new InvalidDataException(path + " is not a Photoshop file.");
                reader.Skip(6 + 2 + 4 + 4 + 2 + 2);  // reserved, channels, height, width, depth, colour mode
                reader.Skip(reader.UInt32());         // colour mode data
                reader.Skip(reader.UInt32());         // image resources
                var names = new List<string>();
                if (reader.UInt32() == 0) return names;   // layer and mask information
                if (reader.UInt32() == 0) return names;   // layer information
                int count = Math.Abs(reader.Int16());
                for (int i = 0; i < count; i++)
                {
                    reader.Skip(16);
                    reader.Skip(6 * reader.UInt16());     // channel information
                    reader.Skip(4 + 4 + 4);               // blend signature and key, opacity, clipping, flags, filler
                    uint extra = reader.UInt32();
                    long end = reader.Position + extra;
                    reader.Skip(reader.UInt32());         // layer mask data
                    reader.Skip(reader.UInt32());         // blending ranges
                    int nameLength = reader.Byte();
                    string name = Encoding.GetEncoding(1252).GetString(reader.Bytes(nameLength));
                    reader.Skip((4 - (nameLength + 1) % 4) % 4);
                    bool groupEnd = false;
                    while (reader.Position + 12 <= end)
                    {
                        reader.Skip(4);                   // signature
                        string key = reader.Ascii(4);
                        uint length = reader.UInt32();
                        long next = reader.Position + length;
                        if (key == "luni") name = Encoding.BigEndianUnicode.GetString(reader.Bytes((int)reader.UInt32() * 2)).TrimEnd('\0');
                        if (key == "lsct" || key == "lsdk") groupEnd = reader.UInt32() == 3;
                        reader.Seek(next);
                    }
                    reader.Seek(end);
                    if (!groupEnd) names.Add(name);
                }
                return names;
            }
        }

        private sealed class BigEndianReader : IDisposable
        {
            private readonly Stream m_stream;

            public BigEndianReader(Stream stream)
            {
                m_stream = stream;
            }

            public long Position => m_stream.Position;

            public byte[] Bytes(int count)
            {
                var bytes = new byte[count];
                if (m_stream.Read(bytes, 0, count) != count) throw new EndOfStreamException();
                return bytes;
            }

            public int Byte() => Bytes(1)[0];
            public string Ascii(int count) => Encoding.ASCII.GetString(Bytes(count));
            public ushort UInt16() { byte[] b = Bytes(2); return (ushort)(b[0] << 8 | b[1]); }
            public short Int16() => (short)UInt16();
            public uint UInt32() { byte[] b = Bytes(4); return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
            public void Skip(long count) => m_stream.Seek(count, SeekOrigin.Current);
            public void Seek(long position) => m_stream.Seek(position, SeekOrigin.Begin);
            public void Dispose() => m_stream.Dispose();
        }
    }
}
