/*
 * Represents a Civil 3D surface slope label, which is either drawn on a surface or only planned in
 * memory. The null or non-null state of ObjectId decides where the properties come from: after the
 * label exists, locations, type and style are read from the drawing object, while before that they
 * come from private fields. Setters take effect only while ObjectId is null. Create draws the
 * label from those stored values and stores its new ObjectId. ToString, ReadXml and WriteXml
 * render the same values as text or XML.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects.Styles;
using MELMEVEX_PipeNetworkResources.Localization;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;

namespace PipeNetworkToolsCore.Objects.Labels
{
    public class SurfaceSlopeLabel : SurfaceLabelBase, ISurfaceSlopeLabel
    {
        #region "Fields"

        /// <summary>
        /// Both locations default to the origin, so a point missing from the XML or never set is
        /// placed at (0,0,0).
        /// </summary>
        private IPoint _location1 = new Point(0, 0, 0);

        private IPoint _location2 = new Point(0, 0, 0);
        /// <summary>
        /// The rotation is stored only in this field; no part of this class reads it from the
        /// drawing or passes it to Create.
        /// </summary>
        private double _rotation = double.NaN;
        private LabelType _labelType = LabelType.OnePoint;
        private IStyle _style;

        #endregion

        #region "Properties"

        /// <summary>
        /// The owner is kept in the base-class field _owner, which the constructors and Create also
        /// set.
        /// </summary>
        public ISurface Owner
        {
            get => _owner;
            set => _owner = value;
        }

        public IPoint Location1
        {
            get
            {
                IPoint retVal = null;
                // A drawn label is opened for read in a committed transaction, and its first
                // location is wrapped in a new Point on each call.
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var label = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel;
                        retVal = new Point(label.Location);
                    });
                }
                else
                {
                    retVal = _location1;
                }

                return retVal;
            }
            set
            {
                // Once the label exists the assignment is silently ignored; the drawing object's
                // location is not changed.
                if (ObjectId.IsNull)
                {
                    _location1 = value;
                }
            }
        }

        public IPoint Location2
        {
            get
            {
                IPoint retVal = null;
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var label = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel;
                        // Reads the second point of the drawing object, whether the label is
                        // one-point or two-point.
                        retVal = new Point(label.Location2);
                    });
                }
                else
                {
                    retVal = _location2;
                }

                return retVal;
            }
            set
            {
                if (ObjectId.IsNull)
                {
                    _location2 = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, the getter returns the field even after the label is drawn.
        /// </summary>
        public override double Rotation
        {
            get => _rotation;
            set
            {
                if (ObjectId.IsNull)
                {
                    _rotation = value;
                }
            }
        }

        public LabelType Type
        {
            get
            {
                var retVal = LabelType.OnePoint;
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        var label = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel;
                        // The drawing label's slope type is mapped onto LabelType: TwoPoints
                        // becomes TwoPoint, and every other type stays OnePoint.
                        if (label.SlopeLabelType == SurfaceSlopeLabelType.TwoPoints)
                        {
                            retVal = LabelType.TwoPoint;
                        }
                    });
                }
                else
                {
                    retVal = _labelType;
                }

                return retVal;
            }
            set
            {
                if (ObjectId.IsNull)
                {
                    _labelType = value;
                }
            }
        }
        public override IStyle Style
        {
            get
            {
                IStyle retVal = null;

                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel label = tr.GetObject(ObjectId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel;
                        // Wraps the drawing label's current style ID, so each call builds a new
                        // style object.
                        retVal = new SurfaceSlopeLabelStyle(label.StyleId);
                    });
                }
                else
                {
                    retVal = _style;
                }
                return retVal;
            }
            set
            {
                if (ObjectId.IsNull)
                {
                    _style = value;
                }
            }
        }
        #endregion

        #region "Constructors"

        /// <summary>
        /// Searches the slope labels of each surface and stops at the first one that contains this
        /// label; if no surface matches, no owner is set.
        /// </summary>
        public SurfaceSlopeLabel(ObjectId labelId) : base(labelId)
        {
            ObjectId = labelId;

            foreach (var ownerSurface in Civil3D.Surfaces())
            {
                var labelIds =
                    Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel.GetAvailableSurfaceSlopeLabelIds(ownerSurface.ObjectId);
                foreach (ObjectId id in labelIds)
                {
                    if (id == labelId)
                    {
                        _owner = ownerSurface;
                        return;
                    }
                }
            }

        }

        public SurfaceSlopeLabel(ObjectId labelId, ObjectId ownerSurface) : base(labelId)
        {
            ObjectId = labelId;
            // A null surface ID leaves the owner unset instead of wrapping an empty ID.
            if (!ownerSurface.IsNull)
            {
                _owner = new Surface(ownerSurface);
            }
        }

        public SurfaceSlopeLabel(ObjectId labelId, ISurface ownerSurface) : base(labelId)
        {
            ObjectId = labelId;
            if (ownerSurface != null)
            {
                _owner = ownerSurface;
            }
        }

        public SurfaceSlopeLabel() { }
        #endregion
        #region "Methods"

        #region "Create"
        /// <summary>
        /// Must be called while ObjectId is null, so the location, type and style getters below
        /// return the values stored in the fields.
        /// </summary>
        public override bool Create(ISurface ownerSurface)
        {
            _owner = ownerSurface;

            ObjectId newLabelid = ObjectId.Null;


            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, tr =>
            {
                // The owner, locations and style are cast to their concrete types, whose ObjectId
                // and AsPoint2d members the Civil 3D create calls need.
                var owner = _owner as Surface;
                var location1 = Location1 as Point;
                var location2 = Location2 as Point;
                var style = Style as StyleBase;
                if (Type == LabelType.OnePoint)
                {
                    // A one-point label uses only Location1, and the Z values of both locations
                    // are dropped by AsPoint2d.
                    newLabelid = Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel.Create(owner.ObjectId, location1.AsPoint2d, style.ObjectId);
                }
                else
                {
                    newLabelid = Autodesk.Civil.DatabaseServices.SurfaceSlopeLabel.Create(owner.ObjectId, location1.AsPoint2d, location2.AsPoint2d,
                        style.ObjectId);
                }
            });
            // A null ID from the create call becomes an exception, so a false return is never
            // reached after a failed creation.
            if (newLabelid == ObjectId.Null)
                throw (new Exception("Could not create label."));
            ObjectId = newLabelid;
            return ObjectId.IsNull == false;
        }

        #endregion

        #region "Override Methods"

        public override String ToString()
        {
            // Style|Label Type|X1,Y1
            string retVal = "";
            // Example: a one-point label at (100, 200) gives the style name, the one-point type
            // name and "100,200", separated by bars.
            string labelType = (Type == LabelType.TwoPoint) ? ObjectNames.SlopeLabelTwoPoint : ObjectNames.SlopeLabelOnePoint;
            retVal = Style.Name + "|" + labelType + "|" + Location1.X.ToString() + "," + Location1.Y.ToString();
            // Only two-point labels add a fourth part with the second location.
            if (Type == LabelType.TwoPoint)
            {
                retVal += "|" + Location2.X.ToString() + "," + Location2.Y.ToString();
            }
            return retVal;
        }
        #endregion

        #region "IXmlSerializable Implementation"

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            var styleName = reader.GetAttribute("Style");
            var str1 = reader.GetAttribute("Type");

            // A style name that is not among the drawing's slope label styles is replaced by the
            // first style in that list.
            if (Civil3D.LabelStyles.SurfaceLabelStyleSlopeNames().Contains(styleName))
            {
                Style = new SurfaceSlopeLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleSlopeId(styleName));
            }
            else
            {
                string defaultStyle = Civil3D.LabelStyles.SurfaceLabelStyleSlopeNames()[0];
                Style = new SurfaceSlopeLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleSlopeId(defaultStyle));
            }

            // The Type attribute must match an enum name exactly; any other value leaves Type
            // unchanged.
            if (str1 == LabelType.TwoPoint.ToString())
            {
                Type = LabelType.TwoPoint;
            }
            else if (str1 == LabelType.OnePoint.ToString())
            {
                Type = LabelType.OnePoint;
            }


            // The emptiness check must come before ReadStartElement, because after that call the
            // reader has moved past the start tag.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                // XNode.ReadFrom consumes each child element, so the loop advances and ends at the
                // first node that is not an element.
                while (reader.NodeType == XmlNodeType.Element)
                {
                    if (XNode.ReadFrom(reader) is XElement element)
                    {
                        if (element.Name == "Location1")
                        {
                            IPoint pt1 = new Point(0, 0);
                            XAttribute xAtt = element.Attribute("X");
                            // A missing or unparsable X, Y or Z attribute leaves that coordinate
                            // at 0.
                            if (xAtt != null && double.TryParse(xAtt.Value, out var tempDouble))
                                pt1.X = tempDouble;

                            XAttribute yAtt = element.Attribute("Y");
                            if (yAtt != null && double.TryParse(yAtt.Value, out tempDouble))
                            {
                                pt1.Y = tempDouble;
                            }

                            XAttribute zAtt = element.Attribute("Z");
                            if (zAtt != null && double.TryParse(zAtt.Value, out tempDouble))
                            {
                                pt1.Z = tempDouble;
                            }

                            // Like every setter here, this assignment applies only while ObjectId
                            // is null, so reading XML into a drawn label changes none of its
                            // values.
                            Location1 = pt1;
                        }

                        if (element.Name == "Location2")
                        {
                            IPoint pt1 = new Point(0, 0);
                            XAttribute xAtt = element.Attribute("X");
                            if (xAtt != null && double.TryParse(xAtt.Value, out var tempDouble))
                                pt1.X = tempDouble;

                            XAttribute yAtt = element.Attribute("Y");
                            if (yAtt != null && double.TryParse(yAtt.Value, out tempDouble))
                            {
                                pt1.Y = tempDouble;
                            }

                            XAttribute zAtt = element.Attribute("Z");
                            if (zAtt != null && double.TryParse(zAtt.Value, out tempDouble))
                            {
                                pt1.Z = tempDouble;
                            }

                            Location2 = pt1;
                        }
                    }
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// The Style attribute is written from Style.Name.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // The attributes are written before any child element, because XmlWriter can add
            // attributes only to the open start tag.
            writer.WriteAttributeString("Style", Style?.Name);
            writer.WriteAttributeString("Type", Type.ToString());

            writer.WriteStartElement("Location1");
            // The "#.0000" format keeps four decimals, so 12.5 becomes "12.5000" and 0 becomes
            // ".0000".
            writer.WriteAttributeString("X", Location1.X.ToString("#.0000"));
            writer.WriteAttributeString("Y", Location1.Y.ToString("#.0000"));
            // Z is written only when it is above zero, so a zero or negative Z is read back as 0.
            if (Location1.Z > 0)
            {
                writer.WriteAttributeString("Z", Location1.Z.ToString("#.0000"));
            }

            writer.WriteEndElement();

            // Location2 is written only for two-point labels, and ReadXml then leaves the second
            // point at its default.
            if (Type == LabelType.TwoPoint)
            {
                writer.WriteStartElement("Location2");
                writer.WriteAttributeString("X", Location2.X.ToString("#.0000"));
                writer.WriteAttributeString("Y", Location2.Y.ToString("#.0000"));
                if (Location2.Z > 0)
                {
                    writer.WriteAttributeString("Z", Location2.Z.ToString("#.0000"));
                }

                writer.WriteEndElement();
            }
        }


        #endregion
        #endregion
    }
}
