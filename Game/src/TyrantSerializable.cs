using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Base of every message and every piece of data that travels or is saved. The format is XML through
/// XmlSerializer; every concrete TyrantSerializable subclass of the loaded assemblies is a known type,
/// so a field typed TyrantSerializable carries any of them. Fields marked [XmlIgnore],
/// [NonSerialized] or [DoNotSerialize] are not carried. Every load returns a new object and calls
/// its PostLoadInit.
/// </summary>
[Serializable]
public class TyrantSerializable
{
    static readonly object sync = new object();
    static readonly UTF8Encoding utf8 = new UTF8Encoding(false);
    static Type[] knownTypes;
    static Dictionary<string, Type> typesByRootName;
    static XmlAttributeOverrides overrides;
    static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();
    static bool watchingAssemblies;

    /// <summary>
    /// Called on every object returned by a load; overrides rebuild what is not serialized
    /// (dictionaries, lookup lists) from the serialized fields.
    /// </summary>
    public virtual void PostLoadInit()
    {
    }

    /// <summary>The object's XML (indented), for logs and files.</summary>
    public virtual string ToXML()
    {
        return utf8.GetString(Serialize(this, true));
    }

    /// <summary>The object's XML as UTF-8 bytes, serialized afresh on every call.</summary>
    public byte[] ToByteArray()
    {
        return Serialize(this, false);
    }

    /// <summary>A new object read from XML bytes: of the type the XML names if that is this type or one
    /// derived from it, else of this object's type.</summary>
    public TyrantSerializable LoadFromByteArray(byte[] bytes)
    {
        using (var stream = new MemoryStream(bytes))
        {
            return Deserialize(stream, GetType());
        }
    }

    public TyrantSerializable LoadFromXML(string xml)
    {
        return LoadFromByteArray(utf8.GetBytes(xml));
    }

    /// <summary>A new object read from an XML file (see LoadFromByteArray).</summary>
    public TyrantSerializable LoadFromFile(string path)
    {
        using (var stream = File.OpenRead(path))
        {
            return Deserialize(stream, GetType());
        }
    }

    /// <summary>Writes the object's XML to the file, creating its folder when missing.</summary>
    public void Save(string path)
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(path, Serialize(this, true));
    }

    /// <summary>A deep copy through the serialized form: unserialized fields are left at their
    /// defaults.</summary>
    public TyrantSerializable CreateCopy()
    {
        return LoadFromByteArray(ToByteArray());
    }

    static byte[] Serialize(TyrantSerializable target, bool indent)
    {
        var settings = new XmlWriterSettings();
        settings.Encoding = utf8;
        settings.Indent = indent;
        // Text is carried as typed: line ends are written as character references, and characters
        // that XML does not allow do not stop the write.
        settings.NewLineHandling = NewLineHandling.Entitize;
        settings.CheckCharacters = false;
        using (var stream = new MemoryStream())
        {
            using (var writer = XmlWriter.Create(stream, settings))
            {
                SerializerFor(target.GetType()).Serialize(writer, target);
            }
            return stream.ToArray();
        }
    }

    static TyrantSerializable Deserialize(Stream stream, Type expected)
    {
        var settings = new XmlReaderSettings();
        settings.CheckCharacters = false;
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        using (var reader = XmlReader.Create(stream, settings))
        {
            reader.MoveToContent();
            Type type = expected;
            Type named;
            lock (sync)
            {
                EnsureKnownTypes();
                typesByRootName.TryGetValue(reader.LocalName, out named);
            }
            if (named != null && expected.IsAssignableFrom(named))
            {
                type = named;
            }
            var loaded = (TyrantSerializable)SerializerFor(type).Deserialize(reader);
            if (loaded != null)
            {
                loaded.PostLoadInit();
            }
            return loaded;
        }
    }

    static XmlSerializer SerializerFor(Type type)
    {
        lock (sync)
        {
            EnsureKnownTypes();
            XmlSerializer serializer;
            if (!serializers.TryGetValue(type, out serializer))
            {
                serializer = new XmlSerializer(type, overrides, knownTypes, null, null);
                serializers.Add(type, serializer);
            }
            return serializer;
        }
    }

    /// <summary>Finds the concrete subclasses and the fields to skip; called under the lock.</summary>
    static void EnsureKnownTypes()
    {
        if (knownTypes != null)
        {
            return;
        }
        if (!watchingAssemblies)
        {
            watchingAssemblies = true;
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
        }
        var found = new List<Type>();
        var skip = new XmlAttributeOverrides();
        var ignored = new XmlAttributes();
        ignored.XmlIgnore = true;
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types = TypesOf(assembly);
            bool hasOwnTypes = false;
            foreach (Type type in types)
            {
                if (IsKnownType(type))
                {
                    found.Add(type);
                    hasOwnTypes = true;
                }
            }
            if (!hasOwnTypes)
            {
                continue;
            }
            // [NonSerialized] and [DoNotSerialize] mean the same as [XmlIgnore] in this game.
            foreach (Type type in types)
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.IsDefined(typeof(DoNotSerialize), false))
                    {
                        skip.Add(type, field.Name, ignored);
                    }
                }
            }
        }
        var byName = new Dictionary<string, Type>();
        foreach (Type type in found)
        {
            string name = RootName(type);
            if (!byName.ContainsKey(name))
            {
                byName.Add(name, type);
            }
        }
        knownTypes = found.ToArray();
        typesByRootName = byName;
        overrides = skip;
        serializers.Clear();
    }

    static bool IsKnownType(Type type)
    {
        return type.IsSubclassOf(typeof(TyrantSerializable)) && type.IsVisible && !type.IsAbstract
            && !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null;
    }

    static Type[] TypesOf(Assembly assembly)
    {
        if (assembly.IsDynamic)
        {
            return Type.EmptyTypes;
        }
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return Array.FindAll(e.Types, t => t != null);
        }
    }

    static string RootName(Type type)
    {
        var root = (XmlRootAttribute)Attribute.GetCustomAttribute(type, typeof(XmlRootAttribute));
        if (root != null && !string.IsNullOrEmpty(root.ElementName))
        {
            return root.ElementName;
        }
        var xmlType = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute));
        if (xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName))
        {
            return xmlType.TypeName;
        }
        return type.Name;
    }

    /// <summary>An assembly loaded later that brings subclasses makes the known types be found
    /// again.</summary>
    static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
    {
        foreach (Type type in TypesOf(args.LoadedAssembly))
        {
            if (IsKnownType(type))
            {
                lock (sync)
                {
                    knownTypes = null;
                }
                return;
            }
        }
    }
}
