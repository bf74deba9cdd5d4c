// Stand-in for the AutoCAD .NET API (the CAD host cannot run here): command and extension-application
// attributes, the host's exception with its error status, and runtime class descriptors (RXClass).
using System;
using System.Collections.Generic;
using System.Text;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        /// <summary>The command runs in the application context; the host does not lock the document for it.</summary>
        Session = 0x200000
    }

    /// <summary>Marks a method as a command the host runs by its global name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
            Flags = flags;
        }

        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    /// <summary>Implemented by the class the host creates when it loads a plug-in.</summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>Names the plug-in's IExtensionApplication class.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    public enum ErrorStatus
    {
        OK = 0,
        InvalidInput,
        InvalidExtents,
        AlreadyInDb,
        NoActiveTransactions,
        NotInDatabase,
        NotOpenForRead,
        NotOpenForWrite,
        NotTopTransaction,
        NullObjectId,
        OnLockedLayer,
        RegappIdNotFound,
        UnknownHandle,
        WasErased,
        DegenerateGeometry,
        DuplicateRecordName,
        KeyNotFound
    }

    /// <summary>The host's exception: an error status and a message.</summary>
    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus, string message) : base(message) { }
    }

    public abstract class RXObject
    {
        private static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();

        /// <summary>The class descriptor of a managed type; one descriptor per type, so descriptors compare by reference.</summary>
        public static RXClass GetClass(Type type)
        {
            if (type == null)
                return null;
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out RXClass c))
                    Classes[type] = c = new RXClass(type);
                return c;
            }
        }

        public RXClass GetRXClass() => GetClass(GetType());
    }

    /// <summary>A runtime class descriptor: its name, DXF name and parent class.</summary>
    public sealed class RXClass : RXObject
    {
        // DXF names that differ from the rule in DxfName (names the code filters by).
        private static readonly Dictionary<string, string> DxfExceptions = new Dictionary<string, string>
        {
            ["Autodesk.AutoCAD.DatabaseServices.MLeader"] = "MULTILEADER",
            ["Autodesk.AutoCAD.DatabaseServices.Polyline"] = "LWPOLYLINE",
            ["Autodesk.AutoCAD.DatabaseServices.DBText"] = "TEXT",
            ["Autodesk.Civil.DatabaseServices.SectionView"] = "AECC_GRAPH_SECTION_VIEW"
        };

        private readonly Type _type;

        internal RXClass(Type type)
        {
            _type = type;
        }

        public RXClass MyParent => GetClass(_type.BaseType);

        /// <summary>
        /// The entity type name selection filters match (group code 0): AutoCAD classes by their upper-case name,
        /// Civil classes as AECC_ plus their name in upper-case words (ProfileView -> AECC_PROFILE_VIEW).
        /// </summary>
        public string DxfName
        {
            get
            {
                if (DxfExceptions.TryGetValue(_type.FullName, out string name))
                    return name;
                if (_type.Namespace == null || !_type.Namespace.StartsWith("Autodesk.Civil", StringComparison.Ordinal))
                    return _type.Name.ToUpperInvariant();
                StringBuilder sb = new StringBuilder("AECC");
                for (int i = 0; i < _type.Name.Length; i++)
                {
                    char c = _type.Name[i];
                    if (i == 0 || (char.IsUpper(c) && !char.IsUpper(_type.Name[i - 1])))
                        sb.Append('_');
                    sb.Append(char.ToUpperInvariant(c));
                }
                return sb.ToString();
            }
        }

        public bool IsDerivedFrom(RXClass other) => other != null && other._type.IsAssignableFrom(_type);

        public override string ToString() => _type.Name;
    }
}
