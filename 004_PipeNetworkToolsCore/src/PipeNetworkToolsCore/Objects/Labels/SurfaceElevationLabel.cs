/*
 * Wraps a Civil 3D surface elevation label so that it can exist either as a pending description
 * held in memory or as a live drawing object, depending on whether ObjectId is null. While
 * ObjectId is null, the property setters store values in private fields. Create then builds the
 * drawing label from those fields inside a committed transaction and keeps its id. After that, the
 * getters read from the drawing object, and the Location, rotation and dragged-location setters
 * write to it. ReadXml fills the pending fields from an XML element, falling back to the first
 * available style name when a stored name is unknown, and WriteXml emits the same shape. Other
 * constructors either bind to an existing label and find its owning surface, or create a new label
 * at once.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects.Styles;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PipeNetworkToolsCore.Objects.Labels
{
    public class SurfaceElevationLabel : SurfaceLabelBase, ISurfaceElevationLabel
    {
        /// <summary>
        /// Pending insertion point used before Create, starting at the origin; the DraggedLocation
        /// getter also falls back to it when no dragged point was set.
        /// </summary>
        private IPoint _location = new Point(0, 0, 0);
        private IMarkerStyle _marker;
        /// <summary>
        /// Stays null until a dragged point is assigned, which the DraggedLocation getter treats as
        /// "not dragged" and answers with _location.
        /// </summary>
        private IPoint _draggedLocation;
        private double _rotation;
        private double _markerRotation;
        private IStyle _style;

        /// <summary>
        /// Binds to an existing label. ObjectId is assigned here only for a non-null label id, and
        /// the owner is built from the surface id only when both ids are non-null.
        /// </summary>
        public SurfaceElevationLabel(ObjectId labelId, ObjectId ownerSurface) : base(labelId)
        {
            if (!labelId.IsNull)
            {
                this.ObjectId = labelId;

                if (!ownerSurface.IsNull)
                {
                    this._owner = new Surface(ownerSurface);
                }
            }
        }

        /// <summary>
        /// Same binding as the id-based overload, but it reuses the given surface object instead of
        /// wrapping an id; a null surface leaves _owner unassigned.
        /// </summary>
        public SurfaceElevationLabel(ObjectId labelId, ISurface ownerSurface) : base(labelId)
        {
            if (!labelId.IsNull)
            {
                this.ObjectId = labelId;
                if (ownerSurface != null)
                {
                    this._owner = ownerSurface;
                }
            }
        }

        /// <summary>
        /// Finds the owner by scanning every surface from Civil3D.Surfaces() and querying that
        /// surface's elevation label ids. The first surface whose list holds labelId becomes the
        /// owner and the scan returns. If no surface holds it, _owner stays unassigned.
        /// </summary>
        public SurfaceElevationLabel(ObjectId labelId) : base(labelId)
        {
            if (!labelId.IsNull)
            {
                this.ObjectId = labelId;
                var allSurfaces = Civil3D.Surfaces();

                foreach (Surface surface in allSurfaces)
                {
                    var allLabels = Autodesk.Civil.DatabaseServices.SurfaceElevationLabel.GetAvailableSurfaceElevationLabelIds(surface.ObjectId);
                    foreach (var label in allLabels)
                    {
                        if ((ObjectId)label == labelId)
                        {
                            this._owner = surface;
                            return;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Creates a new label in the drawing straight away inside a committed transaction, then
        /// wraps the new id and the given surface.
        /// </summary>
        public SurfaceElevationLabel(ObjectId styleId, ObjectId markerStyleId, ObjectId surfaceId, Autodesk.AutoCAD.Geometry.Point2d insertionPoint)
        {
            ObjectId newLabelId = ObjectId.Null;

            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                newLabelId = Autodesk.Civil.DatabaseServices.SurfaceElevationLabel.Create(surfaceId, insertionPoint, styleId, markerStyleId);
            });

            // Guards against a null id coming back from Create, so a constructed object always
            // refers to a drawing label.
            if (newLabelId.IsNull) { throw new System.Exception("Could not create label."); }


            this.ObjectId = newLabelId;
            this._owner = new Surface(surfaceId);
        }

        /// <summary>
        /// Used with the property setters or ReadXml to prepare a label before Create is called.
        /// </summary>
        public SurfaceElevationLabel()
        {
        }

        /// <summary>
        /// Always replaces the owner, but builds a drawing label only while ObjectId is null and an
        /// owner is present. The result reports whether an id exists afterwards, so calling it on
        /// an already created label returns true without creating a second one. The owner must be a
        /// Surface, Location a Point and both styles StyleBase instances, or the casts below give
        /// null.
        /// </summary>
        public override bool Create(ISurface ownerSurface)
        {
            this._owner = ownerSurface;

            if (this.ObjectId.IsNull && this._owner != null)
            {
                var newLabelId = ObjectId.Null;

                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                {
                    // ObjectId is still null inside this transaction, so each getter here returns
                    // the pending field value rather than reading the drawing.
                    var aOwner = this._owner as Surface;
                    var aLocation = this.Location as Point;
                    var aStyle = this.Style as StyleBase;
                    var aRotation = this.Rotation;
                    var aMarkRot = this.MarkerRotation;
                    var aDragLoc = this.DraggedLocation as Point;
                    var aMarkerStyle = this.MarkerStyle as StyleBase;

                    newLabelId = Autodesk.Civil.DatabaseServices.SurfaceElevationLabel.Create(aOwner.ObjectId,
                        aLocation.AsPoint2d, aStyle.ObjectId, aMarkerStyle.ObjectId);
                    var aNewLabel = AutoCAD.GetDBObject(newLabelId, OpenMode.ForWrite, null) as Autodesk.Civil.DatabaseServices.SurfaceElevationLabel;

                    // The drawing label position is overridden only when the dragged X or Y
                    // differs from Location. Example: Location (10,20) and DraggedLocation (15,25)
                    // set LabelLocation to the dragged point including its Z. An unset dragged
                    // point falls back to Location, so nothing is applied.
                    if (aDragLoc.X != aLocation.X || aDragLoc.Y != aLocation.Y)
                    {
                        aNewLabel.LabelLocation = aDragLoc.AsPoint3d;
                    }

                    // Rotations are applied after creation because the Create call takes no
                    // angles.
                    aNewLabel.RotationAngle = aRotation;
                    aNewLabel.AnchorMarkerRotationAngle = aMarkRot;
                });

                if (newLabelId.IsNull) { throw new Exception("Could not create label."); }


                // From here on every property reads and writes the drawing object instead of the
                // pending fields.
                this.ObjectId = newLabelId;
            }
            return !this.ObjectId.IsNull;
        }

        /// <summary>
        /// Builds a pipe-separated summary: style name, marker style name, location X,Y, dragged
        /// X,Y,Z and rotation, for example "Std|Dot|10,20|15,25,0.0|0". Marker rotation is not
        /// included. Each property access on a created label opens its own transaction, and a null
        /// Style or MarkerStyle makes the name lookups throw.
        /// </summary>
        public override string ToString()
        {
            string retVal;
            string draggedElevation = Convert.ToString(this.DraggedLocation.Z);

            // A NaN elevation is written as "0.0" instead of "NaN".
            if (double.IsNaN(this.DraggedLocation.Z))
            {
                draggedElevation = "0.0";
            }

            retVal = $"{this.Style.Name}|{this.MarkerStyle.Name}|{this.Location.X.ToString()},{this.Location.Y.ToString()}" +
                $"|{this.DraggedLocation.X.ToString()},{this.DraggedLocation.Y.ToString()},{draggedElevation}|{this.Rotation.ToString()}" +
                $"";

            return retVal;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads only an element named SurfaceElevationLabel; any other name leaves the object and
        /// the reader position unchanged. The style setters store values only while ObjectId is
        /// null, so on a created label the Style and Marker entries have no effect.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();

            if (reader.Name == "SurfaceElevationLabel")
            {
                var aLabelStyle = reader.GetAttribute("Style");
                // A missing or unknown Style attribute falls back to the first spot label style
                // name, and an empty name list makes the [0] lookup throw.
                if (Civil3D.LabelStyles.SurfaceLabelStyleSpotNames().Contains(aLabelStyle))
                {
                    this.Style = new SurfaceElevationLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleSpotId(aLabelStyle));
                }
                else
                {
                    var fallbackStyle = Civil3D.LabelStyles.SurfaceLabelStyleSpotNames()[0];
                    this.Style = new SurfaceElevationLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleSpotId(fallbackStyle));
                }

                // IsEmptyElement must be captured before ReadStartElement moves past the start
                // tag. A self-closing element has no end tag, so ReadEndElement is skipped for it.
                bool wasEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!wasEmpty)
                {
                    // XNode.ReadFrom consumes one whole child element and advances the reader, so
                    // the loop ends at the first node that is not an element.
                    while (reader.NodeType == XmlNodeType.Element)
                    {
                        var anElement = XNode.ReadFrom(reader) as XElement;

                        //marker
                        if (anElement.Name == "Marker")
                        {
                            // The Marker element text is the marker style name; empty text keeps
                            // the current marker style, and an unknown name falls back to the
                            // first marker style.
                            var aMarkerStyle = anElement.Value;
                            if (!string.IsNullOrEmpty(aMarkerStyle))
                            {
                                if (Civil3D.Styles.MarkerStyleNames().Contains(aMarkerStyle))
                                {
                                    this.MarkerStyle = new MarkerStyle(Civil3D.Styles.MarkerStyleId(aMarkerStyle));
                                }
                                else
                                {
                                    var fallbackStyle = Civil3D.Styles.MarkerStyleNames()[0];
                                    this.MarkerStyle = new MarkerStyle(Civil3D.Styles.MarkerStyleId(fallbackStyle));
                                }
                            }

                            var aAttribute = anElement.Attribute("Rotation");
                            if (aAttribute != null)
                            {
                                // TryParse yields 0 on failure, so an unparsable, zero or negative
                                // rotation leaves MarkerRotation unchanged; only positive values
                                // are applied.
                                double.TryParse(aAttribute.Value, out var markerRottotal);
                                if (markerRottotal > 0)
                                {
                                    this.MarkerRotation = markerRottotal;
                                }
                            }
                        }

                        //locations
                        if (anElement.Name == "Location")
                        {
                            // Each coordinate that is missing or fails to parse keeps the value it
                            // got from new Point(0, 0).
                            IPoint retVal = new Point(0, 0);
                            var aAttribute = anElement.Attribute("X");
                            var bAttribute = anElement.Attribute("Y");
                            var cAttribute = anElement.Attribute("Z");

                            if (aAttribute != null && double.TryParse(aAttribute.Value, out var x))
                            {
                                retVal.X = x;
                            }

                            if (bAttribute != null && double.TryParse(bAttribute.Value, out var y))
                            {
                                retVal.Y = y;
                            }

                            if (cAttribute != null && double.TryParse(cAttribute.Value, out var z))
                            {
                                retVal.Z = z;
                            }
                            this.Location = retVal;
                        }

                        if (anElement.Name == "DraggedLocation")
                        {
                            // Parsed the same way as Location; when the element is absent,
                            // DraggedLocation stays unset and falls back to Location.
                            IPoint retVal = new Point(0, 0);
                            var aAttribute = anElement.Attribute("X");
                            var bAttribute = anElement.Attribute("Y");
                            var cAttribute = anElement.Attribute("Z");

                            if (aAttribute != null && double.TryParse(aAttribute.Value, out var x))
                            {
                                retVal.X = x;
                            }

                            if (bAttribute != null && double.TryParse(bAttribute.Value, out var y))
                            {
                                retVal.Y = y;
                            }

                            if (cAttribute != null && double.TryParse(cAttribute.Value, out var z))
                            {
                                retVal.Z = z;
                            }
                            this.DraggedLocation = retVal;
                        }

                        //RotationAngle
                        if (anElement.Name == "Rotation")
                        {
                            // As with the marker rotation, only a positive parsed value replaces
                            // Rotation.
                            double.TryParse(anElement.Value, out var rottotal);
                            if (rottotal > 0)
                            {
                                this.Rotation = rottotal;
                            }
                        }
                    }
                    // Consumes the closing SurfaceElevationLabel tag so the caller's reader is
                    // left after this element.
                    reader.ReadEndElement();
                }
            }

        }

        /// <summary>
        /// Writes the content of an element the caller has already opened: the Style attribute
        /// first, because attributes must come before child nodes, then the child elements. Numbers
        /// use "#.0000", which gives four decimals and drops a leading zero, for example 0.5
        /// becomes ".5000" and 0 becomes ".0000".
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            //Tekststil
            writer.WriteAttributeString("Style", this.Style?.Name);

            //Marker
            if (this.MarkerStyle != null)
            {
                writer.WriteStartElement("Marker");
                // The Rotation attribute is written only for a nonzero marker rotation, and the
                // element text carries the marker style name.
                if (this.MarkerRotation != 0)
                {
                    writer.WriteAttributeString("Rotation", this.MarkerRotation.ToString("#.0000"));
                }

                writer.WriteString(this.MarkerStyle.Name);
                writer.WriteEndElement();
            }

            //Location
            writer.WriteStartElement("Location");
            writer.WriteAttributeString("X", this.Location.X.ToString("#.0000"));
            writer.WriteAttributeString("Y", this.Location.Y.ToString("#.0000"));
            // Z is written only when it is positive; otherwise ReadXml leaves Z at its default.
            if (this.Location.Z > 0)
            {
                writer.WriteAttributeString("Z", this.Location.Z.ToString("#.0000"));
            }

            writer.WriteEndElement();

            //DraggedLocation
            if (this.DraggedLocation.X != this.Location.X || this.DraggedLocation.Y != this.Location.Y)
            {
                // Written only when the dragged X or Y differs from Location, the same test Create
                // uses. An undragged label therefore produces no element and reads back with
                // DraggedLocation falling back to Location.
                writer.WriteStartElement("DraggedLocation");
                writer.WriteAttributeString("X", this.DraggedLocation.X.ToString("#.0000"));
                writer.WriteAttributeString("Y", this.DraggedLocation.Y.ToString("#.0000"));
                if (this.DraggedLocation.Z > 0)
                {
                    writer.WriteAttributeString("Z", this.DraggedLocation.Z.ToString("#.0000"));
                }

                writer.WriteEndElement();
            }

            //Rotation
            if (this.Rotation > 0)
            {
                // Omitted for zero or negative values, matching ReadXml, which applies only
                // positive rotations.
                writer.WriteElementString("Rotation", this.Rotation.ToString("#.0000"));
            }

        }

        #region Interface
        public ISurface Owner
        {
            get => _owner;
            set
            {
                this._owner = value;
            }
        }

        /// <summary>
        /// For a created label, each get opens a committed transaction and wraps the current
        /// AnchorMarkerStyleId in a new MarkerStyle. It yields null if the id is not a surface
        /// elevation label. Assignments are kept only before creation and are ignored afterwards.
        /// </summary>
        public IMarkerStyle MarkerStyle
        {
            get
            {
                IMarkerStyle retVal = null;

                if (!this.ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            var labelstylemarker = aElLabel.AnchorMarkerStyleId;
                            retVal = new MarkerStyle(labelstylemarker);
                        }
                    });
                }
                else
                {
                    retVal = this._marker;
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId.IsNull)
                {
                    this._marker = value;
                }
            }
        }

        /// <summary>
        /// Created labels report and accept the drawing anchor location. The setter casts the value
        /// to Point and writes only its 2D part, so any Z given is not stored on the label.
        /// </summary>
        public IPoint Location
        {
            get
            {
                IPoint retVal = null;

                if (!this.ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            retVal = new Point(aElLabel.Location);
                        }
                    });
                }
                else
                {
                    retVal = this._location;
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId.IsNull)
                {
                    this._location = value;
                }
                else
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var aLocation = value as Point;
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            aElLabel.Location = aLocation.AsPoint2d;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns NaN when a non-null id does not open as a surface elevation label. Otherwise the
        /// value is the live anchor marker angle, or the pending field before creation.
        /// </summary>
        public double MarkerRotation
        {
            get
            {
                double retVal = double.NaN;

                if (!this.ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            retVal = aElLabel.AnchorMarkerRotationAngle;
                        }
                    });
                }
                else
                {
                    retVal = this._markerRotation;
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId.IsNull)
                {
                    this._markerRotation = value;
                }
                else
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            aElLabel.AnchorMarkerRotationAngle = value;
                        }
                    });
                }

            }
        }

        /// <summary>
        /// Same pattern as MarkerRotation: the live RotationAngle for a created label, NaN when the
        /// object is not an elevation label, and the pending field otherwise.
        /// </summary>
        public override double Rotation
        {
            get
            {
                double retVal = double.NaN;

                if (!this.ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            retVal = aElLabel.RotationAngle;
                        }
                    });
                }
                else
                {
                    retVal = this._rotation;
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId.IsNull)
                {
                    this._rotation = value;
                }
                else
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            aElLabel.RotationAngle = value;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// For a created label, this is the 3D LabelLocation (the text position), kept apart from
        /// Location (the anchor). Before creation an unset value falls back to _location, so
        /// callers never get null while the pending location is set.
        /// </summary>
        public override IPoint DraggedLocation
        {
            get
            {
                IPoint retVal = null;

                if (!this.ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            retVal = new Point(aElLabel.LabelLocation);
                        }
                    });
                }
                else
                {
                    retVal = this._draggedLocation ?? this._location;
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId.IsNull)
                {
                    this._draggedLocation = value;
                }
                else
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var aDraggedLocation = value as Point;
                        if (tr.GetObject(this.ObjectId, OpenMode.ForWrite) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            aElLabel.LabelLocation = aDraggedLocation.AsPoint3d;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// For a created label, each get wraps the drawing StyleId in a new
        /// SurfaceElevationLabelStyle. As with MarkerStyle, the setter takes effect only before
        /// creation.
        /// </summary>
        public override IStyle Style
        {
            get
            {
                IStyle retVal = null;

                if (!this.ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        if (tr.GetObject(this.ObjectId, OpenMode.ForRead) is Autodesk.Civil.DatabaseServices.SurfaceElevationLabel
                        aElLabel)
                        {
                            var labelstyle = aElLabel.StyleId;
                            retVal = new SurfaceElevationLabelStyle(labelstyle);
                        }
                    });
                }
                else
                {
                    retVal = this._style;
                }

                return retVal;
            }
            set
            {
                if (this.ObjectId.IsNull)
                {
                    this._style = value;
                }
            }
        }
        #endregion
    }
}
