// Stand-in for the base of the product's XML message libraries (outside code): every message
// derives from ProcessingInfoBase, and its XML and JSON forms are made by reflection over the
// message's public properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

public abstract class CSMessageBase
{
    public string ToXML()
    {
        return XmlManagedMsg.XMLEncoder.encode(this);
    }

    public void LoadXML(string xml)
    {
        XmlManagedMsg.XMLDecoder.ReadXml(xml, this);
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}

public class ClassDef
{
    public int ClassId { get; set; }
}

public class ProcessingInfoBase : CSMessageBase
{
    private PropertyInfo[] Fields => GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

    /// <summary>The message class's id: a stable number made from its full name.</summary>
    public ClassDef getClassDef()
    {
        return new ClassDef { ClassId = GetType().FullName.Aggregate(17, (hash, c) => unchecked(hash * 31 + c)) & 0x7fffffff };
    }

    public int getNameToFieldId(string name)
    {
        return Array.FindIndex(Fields, p => p.Name == name);
    }

    /// <summary>True when the field holds a value, which is given in value.</summary>
    public bool getFieldValue(int fieldId, out object value)
    {
        value = fieldId < 0 || fieldId >= Fields.Length ? null : Fields[fieldId].GetValue(this);
        var isSet = fieldId < 0 || fieldId >= Fields.Length ? null : GetType().GetProperty("is" + Fields[fieldId].Name + "Set");
        return value != null && (isSet == null || (bool)isSet.GetValue(this));
    }
}

namespace XmlManagedMsg
{
    /// <summary>
    /// A message as XML: the root element is named after its type, simple values are attributes,
    /// nested messages and lists are elements named after their property.
    /// </summary>
    public class XMLEncoder
    {
        public static string encode(object message)
        {
            return message == null ? string.Empty : ToElement(message, message.GetType().Name).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The same XML as encode, through an encoder instance.</summary>
        public string encodeObject(object message)
        {
            return encode(message);
        }

        internal static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]);
        }

        internal static Type ItemType(Type type)
        {
            return type.IsArray ? type.GetElementType() : type.IsGenericType && typeof(IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
        }

        private static XElement ToElement(object value, string name)
        {
            var element = new XElement(name);
            if (IsSimple(value.GetType()))
            {
                element.Value = ToText(value);
                return element;
            }
            foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                object fieldValue = property.GetValue(value);
                if (fieldValue == null || (property.Name.StartsWith("is") && property.Name.EndsWith("Set") && value.GetType().GetProperty(property.Name[2..^3]) != null))
                {
                    continue;
                }
                if (IsSimple(property.PropertyType))
                {
                    element.SetAttributeValue(property.Name, ToText(fieldValue));
                }
                else if (ItemType(property.PropertyType) != null)
                {
                    foreach (object item in (IEnumerable)fieldValue)
                    {
                        if (item != null)
                        {
                            element.Add(ToElement(item, property.Name));
                        }
                    }
                }
                else
                {
                    element.Add(ToElement(fieldValue, property.Name));
                }
            }
            return element;
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case byte[] bytes: return Encoding.UTF8.GetString(bytes);
                case DateTime time: return time.ToString("o", CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public static class XMLDecoder
    {
        /// <summary>
        /// Fills message from the XML and gives it back; with no message, one of the type the root
        /// element names is made.
        /// </summary>
        public static object ReadXml(string xml, object message)
        {
            var root = XElement.Parse(xml);
            message ??= Activator.CreateInstance(typeof(ProcessingInfoBase).Assembly.GetTypes().First(t => t.Name == root.Name.LocalName && typeof(ProcessingInfoBase).IsAssignableFrom(t)));
            Fill(root, message);
            return message;
        }

        public static object ReadXml(string xml)
        {
            return ReadXml(xml, null);
        }

        public static object Unserialize(string xml)
        {
            return ReadXml(xml, null);
        }

        private static void Fill(XElement element, object target)
        {
            foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var type = property.PropertyType;
                if (XMLEncoder.IsSimple(type))
                {
                    var attribute = element.Attribute(property.Name);
                    if (attribute != null)
                    {
                        property.SetValue(target, FromText(attribute.Value, type));
                    }
                }
                else if (XMLEncoder.ItemType(type) is Type itemType)
                {
                    var items = element.Elements(property.Name).Select(e => ToValue(e, itemType)).ToList();
                    if (items.Count == 0)
                    {
                        continue;
                    }
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
                    items.ForEach(item => list.Add(item));
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(itemType, list.Count);
                        list.CopyTo(array, 0);
                        property.SetValue(target, array);
                    }
                    else
                    {
                        property.SetValue(target, list);
                    }
                }
                else if (element.Element(property.Name) is XElement child)
                {
                    property.SetValue(target, ToValue(child, type));
                }
            }
        }

        private static object ToValue(XElement element, Type type)
        {
            if (XMLEncoder.IsSimple(type))
            {
                return FromText(element.Value, type);
            }
            object value = Activator.CreateInstance(type);
            Fill(element, value);
            return value;
        }

        private static object FromText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(byte[])) return Encoding.UTF8.GetBytes(text);
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
