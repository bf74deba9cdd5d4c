using System;
using System.Globalization;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces.Collections;

namespace CysaVia
{
    /// <summary>
    /// Arguments of a collectible's Modified event: the key of the collection it belongs to.
    /// </summary>
    public class CollectibleEventArgs : EventArgs, ICollectibleEventArgs
    {
        public CollectibleEventArgs(string parentKey)
        {
            ParentKey = parentKey ?? "";
        }

        public string ParentKey { get; }
    }

    /// <summary>
    /// An object kept in a drawing collection (crossings, expressions, styles): name,
    /// description and ID, a Modified event, and its Xrecord form.
    /// </summary>
    public class CollectibleBase : ICollectible, ICloneable
    {
        private static long lastId;
        protected string _collectiblesParentKey = "";
        private string _name = "";
        private string _desc = "";
        private long _id;

        public CollectibleBase()
        {
            ID = NewId();
        }

        /// <summary>
        /// A tick-based ID that is never handed out twice in a session, even within one tick.
        /// </summary>
        private static long NewId()
        {
            lock (typeof(CollectibleBase))
            {
                lastId = Math.Max(lastId + 1, DateTime.Now.Ticks);
                return lastId;
            }
        }

        [DataSerialize("Name")]
        public virtual string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnModified();
                }
            }
        }

        [DataSerialize("Description")]
        public virtual string Description
        {
            get { return _desc; }
            set
            {
                if (_desc != value)
                {
                    _desc = value;
                    OnModified();
                }
            }
        }

        [DataSerialize("ID")]
        public virtual long ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnModified();
                }
            }
        }

        public virtual event EventHandler<ICollectibleEventArgs> Modified;

        public virtual void OnModified()
        {
            Modified?.Invoke(this, new CollectibleEventArgs(_collectiblesParentKey));
        }

        /// <summary>A shallow copy with a new ID.</summary>
        public object Clone()
        {
            var clone = (CollectibleBase)MemberwiseClone();
            clone._id = NewId();
            return clone;
        }

        /// <summary>
        /// The Xrecord of this object: one "Key=value" text (group code 1000, invariant culture) for each property
        /// marked with DataSerialize whose value is set. Subclasses with their own format override
        /// this.
        /// </summary>
        public virtual object ToXRecord()
        {
            var rb = new ResultBuffer();
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                var attr = prop.GetCustomAttribute<DataSerializeAttribute>(true);
                object value = attr != null && prop.CanRead && prop.GetIndexParameters().Length == 0 ? prop.GetValue(this) : null;
                if (value != null)
                {
                    rb.Add(new TypedValue(1000, attr.Key + "=" + Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
            }
            return new Xrecord { Data = rb };
        }

        /// <summary>Crossing objects keep cached geometry; a plain collectible has none.</summary>
        public virtual void InvalidateCrossingCache()
        {
        }

        public virtual void EnsureCrossingCache()
        {
        }
    }
}
