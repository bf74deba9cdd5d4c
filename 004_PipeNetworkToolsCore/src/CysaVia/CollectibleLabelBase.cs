using System;

using PipeNetworkToolsCore.Classes;

using MELMEVEX_Resources.Interfaces.Collections;

namespace CysaVia
{
	/// <summary>
	/// Represents a label in the drawing that can be collected.
	/// </summary>
	public class CollectibleLabelBase : PipeNetworkToolsCore.Objects.Labels.LabelBase, ICollectible, ICloneable
	{
		protected string _collectiblesParentKey = "";

		#region -------------------------------------------------------------------------------- ICloneable Support

		/// <summary>
		/// Returns null only if MemberwiseClone cannot be cast to this type, which cannot happen
		/// for a derived instance.
		/// </summary>
		public object Clone()
		{
			// MemberwiseClone is shallow, so the copy shares reference-typed members with the
			// source, including the Modified event handlers. Only the ID is replaced, so the copy
			// is never equal by ID to its source.
			var clonedInstance = this.MemberwiseClone() as CollectibleLabelBase;
			if (clonedInstance != null)
			{
				// Uses the current tick count as the new ID. Two objects created or cloned within
				// one clock tick can receive the same ID.
				clonedInstance.ID = DateTime.Now.Ticks;
			}
			return clonedInstance;
		}

		#endregion // ICloneable Support

		#region -------------------------------------------------------------------- IXrecordDataSerializable Support

		private string _name = "";
		/// <summary>
		/// Gets/sets the name of this object.
		/// </summary>
		[DataSerialize("Name")]
		public virtual string Name
		{
			get { return _name; }
			set
			{
				// OnModified runs only on a real change, so assigning the same value does not
				// raise Modified or set IsModified.
				if (_name != value)
				{
					_name = value;
					this.OnModified();
				}
			}
		}

		private string _desc = "";
		/// <summary>
		/// Gets/sets the description of this object.
		/// </summary>
		[DataSerialize("Description")]
		public virtual string Description
		{
			get { return _desc; }
			set
			{
				if (_desc != value)
				{
					_desc = value;
					this.OnModified();
				}
			}
		}

		private long _id;
		/// <summary>
		/// Gets/sets the ID number of this object.
		/// </summary>
		[DataSerialize("ID")]
		public virtual long ID
		{
			get { return _id; }
			set
			{
				if (_id != value)
				{
					_id = value;
					this.OnModified();
				}
			}
		}

		#endregion																									 

		#region ------------------------------------------------------------------------------------------ Constructors

		public CollectibleLabelBase()
			: base()
		{
			// Setting ID through the property raises Modified and sets IsModified, so a newly
			// created label already counts as modified.
			ID = DateTime.Now.Ticks;
		}

		/// <summary>
		/// This constructor leaves ID at zero and IsModified false; the object is expected to be
		/// filled from existing drawing data.
		/// </summary>
		protected CollectibleLabelBase(Autodesk.AutoCAD.DatabaseServices.ObjectId labelId) : base(labelId)
		{
		}

		#endregion // Constructors

		#region ------------------------------------------------------------------------------------------------- Events

		/// <summary>
		/// Allows this object to trigger the event in the context of this object.
		/// </summary>
		public virtual void OnModified() { Modified?.Invoke(this, new CollectibleEventArgs(_collectiblesParentKey)); IsModified = true; }

		#endregion // Events

		#region ---------------------------------------------------------------------------------------- Public Methods

		/// <summary>
		/// Serializes this object to an Autodesk Xrecord object.
		/// </summary>
		/// <returns></returns>
		public virtual object ToXRecord(object parentDictionary = null) { IsModified = false; return null; }

		/// <summary>
		/// Gets whether this object has been modified since last save.
		/// </summary>
		public virtual bool IsModified { get; private set; }

		#endregion // Methods

		#region -------------------------------------------------------------------------------- IModifyNotification Support

		/// <summary>
		/// Event indicating that this object has been modified.
		/// </summary>
		public virtual event EventHandler<ICollectibleEventArgs> Modified;

		#endregion // IModifyNotification Support
	}
}
