/*
 * Wraps a Civil 3D surface contour label group that is either bound to a drawing entity through
 * ObjectId or held unbound in memory. While bound, the visibility flags and label line points are
 * read and written on the live entity inside transactions. While unbound, they sit in private
 * fields until Create builds the entity from them and binds the wrapper. ToString and WriteXml
 * flatten the three styles, the visibility flags and the points. ReadXml restores them and
 * substitutes the first available contour style when a stored style name is not in the drawing.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using PipeNetworkToolsCore.Classes;
using PipeNetworkToolsCore.Objects.Styles;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PipeNetworkToolsCore.Objects.Labels
{
    public class SurfaceContourLabelGroup : SurfaceLabelBase, ISurfaceContourLabelGroup, IXmlSerializable
    {
        /// <summary>
        /// Backing values used only while ObjectId is null. Once the wrapper is bound, the
        /// visibility getters and setters go to the entity and these fields are no longer read.
        /// </summary>
        private bool _majorVis = false;
        private bool _minorVis = false;
        private bool _userVis = false;
        private bool _lineVis = false;
        /// <summary>
        /// Hides the base Owner with `new` but reads and writes the same _owner field. A caller
        /// holding a base-typed reference reaches the base property instead.
        /// </summary>
        public new ISurface Owner { get => _owner; set => _owner = value; }
        public string Name
        {
            get 
            {
                // Produces "major; minor;user": a space follows the first separator but not the
                // second, and each hidden group gets the lowercased localized off keyword in
                // parentheses. With major "A" visible, minor "B" hidden and user "C" visible, the
                // result is "A; B(keyword);C". All three styles must be non-null, and each
                // visibility check opens a transaction when the wrapper is bound.
                return $"{(MajorIsVisible ? MajorStyle.Name : MajorStyle.Name + $"({MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordOff.ToLower()})")}; " +
                    $"{(MinorIsVisible ? MinorStyle.Name : MinorStyle.Name + $"({MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordOff.ToLower()})")};" +
                    $"{(UserIsVisible ? UserStyle.Name : UserStyle.Name + $"({MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordOff.ToLower()})")}"; 
            }
        }
        public ISurfaceContourLabelStyle MajorStyle { get; set; }
        /// <summary>
        /// While bound, reads and writes IsMajorContourLabelVisible on the entity, opening it
        /// ForRead to read and ForWrite to set. While unbound, it uses _majorVis.
        /// </summary>
        public bool MajorIsVisible
        {
            get
            {
                // retVal is assigned inside the delegate, so the returned value relies on
                // UsingTransactionCommit running the delegate before it returns.
                bool retVal = false;
                if(!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        retVal = entity.IsMajorContourLabelVisible;
                    });
                }
                else
                {
                    retVal = _majorVis;
                }
                return retVal;
            }
            set
            {
                if(!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        entity.IsMajorContourLabelVisible = value;
                    });
                }
                else
                {
                    _majorVis = value;
                }
            }
        }

        public ISurfaceContourLabelStyle MinorStyle { get; set; }
        /// <summary>
        /// Same bound/unbound split as MajorIsVisible, mapped to IsMinorContourLabelVisible and
        /// _minorVis.
        /// </summary>
        public bool MinorIsVisible
        {
            get
            {
                bool retVal = false;
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        retVal = entity.IsMinorContourLabelVisible;
                    });
                }
                else
                {
                    retVal = _minorVis;
                }
                return retVal;
            }
            set
            {
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        entity.IsMinorContourLabelVisible = value;
                    });
                }
                else
                {
                    _minorVis = value;
                }
            }
        }

        public ISurfaceContourLabelStyle UserStyle { get; set; }
        /// <summary>
        /// Same bound/unbound split, mapped to IsUserContourLabelVisible and _userVis.
        /// </summary>
        public bool UserIsVisible
        {
            get
            {
                bool retVal = false;
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        retVal = entity.IsUserContourLabelVisible;
                    });
                }
                else
                {
                    retVal = _userVis;
                }
                return retVal;
            }
            set
            {
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        entity.IsUserContourLabelVisible = value;
                    });
                }
                else
                {
                    _userVis = value;
                }
            }
        }

        /// <summary>
        /// Controls the label line itself rather than a contour class, mapped to IsLabelLineVisible
        /// on the entity or to _lineVis while unbound.
        /// </summary>
        public bool ContourLineVisible
        {
            get
            {
                bool retVal = false;
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        retVal = entity.IsLabelLineVisible;
                    });
                }
                else
                {
                    retVal = _lineVis;
                }
                return retVal;
            }
            set
            {
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        entity.IsLabelLineVisible = value;
                    });
                }
                else
                {
                    _lineVis = value;
                }
            }
        }

        /// <summary>
        /// Label line vertices kept while unbound; Create reads them through Points to place the
        /// new entity.
        /// </summary>
        private List<IPoint> _points = new List<IPoint>();
        public List<IPoint> Points
        {
            // While bound, each call builds a new list from LabelLinePoints, so edits to the
            // returned list never reach the entity. While unbound, it returns the _points list
            // itself, so adding to it changes what Create will use.
            get
            {
                List<IPoint> retVal = new List<IPoint>();
                if(!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(ObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                        foreach (Point2d point in entity.LabelLinePoints)
                        {
                            // LabelLinePoints are 2D, so points read from a bound group carry only
                            // X and Y.
                            retVal.Add(new Point(point));
                        }
                    });
                }
                else
                {
                    retVal = _points;
                }
                return retVal;
            }
            set
            {
                // Assignment only takes effect while unbound; on a bound group the new list is
                // silently discarded.
                if (ObjectId.IsNull)
                {
                    _points = value;
                }
            }
        }

        /// <summary>
        /// The group has no single style: Style always returns null and ignores assignments, while
        /// MajorStyle, MinorStyle and UserStyle carry the real styles.
        /// </summary>
        public override MELMEVEX_Resources.Interfaces.Styles.IStyle Style { get => null; set {} }

        #region ctor
        /// <summary>
        /// Binds to an existing entity, loads its three styles, then finds the owner by scanning
        /// every surface's label group ids. The scan stops at the first surface listing labelId; if
        /// none lists it, _owner keeps whatever the base constructor left.
        /// </summary>
        public SurfaceContourLabelGroup(Autodesk.AutoCAD.DatabaseServices.ObjectId labelId) : base(labelId)
        {
            // ObjectId is set before any visibility property is touched, so those properties go to
            // the entity from here on.
            ObjectId = labelId;

            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
            {
                Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(labelId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;

                // Each style wrapper is built from the style id stored on the entity, so a bound
                // group reports the styles it actually uses.
                MajorStyle = new SurfaceContourLabelStyle(entity.MajorContourLabelStyleId);
                MinorStyle = new SurfaceContourLabelStyle(entity.MinorContourLabelStyleId);
                UserStyle = new SurfaceContourLabelStyle(entity.UserContourLabelStyleId);
            }
            );

            foreach (Surface surface in Civil3D.Surfaces())
            {
                foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId label in Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup.GetAvailableLabelGroupIds(surface.ObjectId))
                {
                    if(label == labelId)
                    {
                        _owner = surface;
                        // Returning here ends the constructor, which is only safe because the
                        // styles were already loaded above.
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Like the scanning constructor, but the owner comes from the given surface id. A null id
        /// leaves _owner unset rather than searching.
        /// </summary>
        public SurfaceContourLabelGroup(Autodesk.AutoCAD.DatabaseServices.ObjectId labelId, Autodesk.AutoCAD.DatabaseServices.ObjectId ownerSurface) : base(labelId)
        {
            ObjectId = labelId;

            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
            {
                //Find Object and assign stuff [Style]  :)
                Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(labelId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;

                MajorStyle = new SurfaceContourLabelStyle(entity.MajorContourLabelStyleId);
                MinorStyle = new SurfaceContourLabelStyle(entity.MinorContourLabelStyleId);
                UserStyle = new SurfaceContourLabelStyle(entity.UserContourLabelStyleId);
            }
            );

            if (!ownerSurface.IsNull)
            { _owner = new Surface(ownerSurface); }

        }
        /// <summary>
        /// Takes an existing ISurface instance as owner directly; null leaves _owner unset.
        /// </summary>
        public SurfaceContourLabelGroup(Autodesk.AutoCAD.DatabaseServices.ObjectId labelId, ISurface ownerSurface) : base(labelId)
        {
            ObjectId = labelId;

            AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
            {
                //Find Object and assign stuff [Style]  :)
                Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup entity = tr.GetObject(labelId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;

                MajorStyle = new SurfaceContourLabelStyle(entity.MajorContourLabelStyleId);
                MinorStyle = new SurfaceContourLabelStyle(entity.MinorContourLabelStyleId);
                UserStyle = new SurfaceContourLabelStyle(entity.UserContourLabelStyleId);
            }
            );

            if (ownerSurface != null)
            { _owner = ownerSurface; }
        }
        /// <summary>
        /// Needed by XmlSerializer for IXmlSerializable types. The three styles stay null until
        /// ReadXml or a caller assigns them, and Name, ToString and Create all dereference them.
        /// </summary>
        public SurfaceContourLabelGroup() : base() {}
        #endregion
        #region Methods
        /// <summary>
        /// Creates the drawing entity only when the group is unbound and an owner is supplied. The
        /// result means "bound afterwards", so an already-bound group returns true without creating
        /// anything. The owner is replaced even when no entity is created.
        /// </summary>
        public override bool Create(ISurface ownerSurface)
        {
            _owner = ownerSurface;
            if(ObjectId.IsNull && !(_owner == null))
            {
                Autodesk.AutoCAD.DatabaseServices.ObjectId newLabelId = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
                // Points are collected before the transaction while ObjectId is still null, so the
                // getter returns _points. Z values are dropped because the API takes Point2d.
                Point2dCollection pts = new Point2dCollection(); 
                foreach(IPoint point in Points)
                {
                    pts.Add(new Point2d(point.X, point.Y));
                }
                AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                {
                    // The owner and styles are cast to their concrete types to reach their
                    // ObjectIds, so they must be this library's Surface and
                    // SurfaceContourLabelStyle.
                    Surface surface = _owner as Surface;
                    SurfaceContourLabelStyle mjrStyle = MajorStyle as SurfaceContourLabelStyle;
                    SurfaceContourLabelStyle minStyle = MinorStyle as SurfaceContourLabelStyle;
                    SurfaceContourLabelStyle usrStyle = UserStyle as SurfaceContourLabelStyle;
                    newLabelId = Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup.Create(surface.ObjectId, pts, mjrStyle.ObjectId, minStyle.ObjectId, usrStyle.ObjectId);
                    Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup label = tr.GetObject(newLabelId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite) as Autodesk.Civil.DatabaseServices.SurfaceContourLabelGroup;
                    // These getters still see a null ObjectId and return the unbound field values,
                    // which are copied onto the new entity. If ObjectId were assigned before this
                    // point, the getters would read the fresh entity's defaults instead.
                    label.IsMajorContourLabelVisible = MajorIsVisible;
                    label.IsMinorContourLabelVisible = MinorIsVisible;
                    label.IsUserContourLabelVisible = UserIsVisible;
                    label.IsLabelLineVisible = ContourLineVisible;
                });
                // Binding happens only after the transaction, so from here on every property talks
                // to the entity.
                ObjectId = newLabelId;
            }
            return !ObjectId.IsNull;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Format is styles separated by ";" then "|", followed by points joined by "|". With
        /// styles A, B and C all visible and points (1,2) and (3,4), it yields "A;B;C|1,2|3,4". A
        /// hidden style gets the off keyword before its separator. Coordinates use default
        /// current-culture formatting.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            str = $"{MajorStyle.Name}";
            if (!MajorIsVisible)
            { str += $"({MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordOff.ToLower()});"; }
            else
            { str += $";"; }
            str += $"{MinorStyle.Name}";
            if (!MinorIsVisible)
            { str += $"({MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordOff.ToLower()});"; }
            else
            { str += $";"; }
            str += $"{UserStyle.Name}";
            if (!UserIsVisible)
            { str += $"({MELMEVEX_PipeNetworkResources.Localization.Keywords.KeywordOff.ToLower()})|"; }
            else
            { str += $"|"; }
            // When bound, each Points access in this loop opens a transaction and rebuilds the
            // list.
            for(int i = 0; i < Points.Count; i++)
            {
                str += $"{Points[i].X},{Points[i].Y}";
                if (i < Points.Count - 1)
                {
                    str += $"|";
                }
            }
            return str;
        }
        #endregion
        #region IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // Returning null is the IXmlSerializable convention for "no schema supplied".
            return null;
        }
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The wrapper element's LineIsVisible attribute must be read before ReadStartElement
            // moves the reader past the start tag. bool.Parse accepts "True" or "False" in any
            // case and throws on other text.
            reader.MoveToContent();
            
            string beenChanged = reader.GetAttribute("LineIsVisible");
            if(!(string.IsNullOrEmpty(beenChanged)))
            {
                bool lineIsVis = bool.Parse(beenChanged);
                ContourLineVisible = lineIsVis;
            }

            // An empty wrapper element is consumed whole by ReadStartElement and has no end tag,
            // so ReadEndElement is skipped for it.
            bool wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!wasEmpty)
            {
                // XNode.ReadFrom consumes one complete child element and leaves the reader on the
                // next node. The loop ends at the first node that is not an element, normally the
                // wrapper's end tag. Children with unrecognized names are read and dropped.
                while (reader.NodeType == XmlNodeType.Element)
                {
                    var nodeElement = System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement;
                    #region Major
                    // The style is set before IsVisible is parsed. A name not found among the
                    // drawing's contour label styles falls back to the first name in that list,
                    // which must therefore hold at least one entry.
                    if (nodeElement.Name == "Major")
                    {
                        XAttribute style = nodeElement.Attribute("Style");
                        if (style != null)
                        {

                            if (Civil3D.LabelStyles.SurfaceLabelStyleContourNames().Contains(style.Value))
                            {
                                MajorStyle = new SurfaceContourLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleContourId(style.Value));
                            }
                            else
                            {
                                string tmpStr = Civil3D.LabelStyles.SurfaceLabelStyleContourNames()[0];
                                MajorStyle = new SurfaceContourLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleContourId(tmpStr));
                            }
                        }
                        XAttribute isVis = nodeElement.Attribute("IsVisible");
                        if (isVis != null)
                        {
                            MajorIsVisible = bool.Parse(isVis.Value);
                        }
                    }
                    #endregion
                    #region Minor
                    // Same handling as Major, applied to MinorStyle and MinorIsVisible.
                    if (nodeElement.Name == "Minor")
                    {
                        XAttribute style = nodeElement.Attribute("Style");
                        if (style != null)
                        {

                            if (Civil3D.LabelStyles.SurfaceLabelStyleContourNames().Contains(style.Value))
                            {
                                MinorStyle = new SurfaceContourLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleContourId(style.Value));
                            }
                            else
                            {
                                string tmpStr = Civil3D.LabelStyles.SurfaceLabelStyleContourNames()[0];
                                MinorStyle = new SurfaceContourLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleContourId(tmpStr));
                            }
                        }
                        XAttribute isVis = nodeElement.Attribute("IsVisible");
                        if (isVis != null)
                        {
                            MinorIsVisible = bool.Parse(isVis.Value);
                        }
                    }
                    #endregion
                    #region User
                    // Same handling as Major, applied to UserStyle and UserIsVisible.
                    if (nodeElement.Name == "User")
                    {
                        XAttribute style = nodeElement.Attribute("Style");
                        if (style != null)
                        {

                            if (Civil3D.LabelStyles.SurfaceLabelStyleContourNames().Contains(style.Value))
                            {
                                UserStyle = new SurfaceContourLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleContourId(style.Value));
                            }
                            else
                            {
                                string tmpStr = Civil3D.LabelStyles.SurfaceLabelStyleContourNames()[0];
                                UserStyle = new SurfaceContourLabelStyle(Civil3D.LabelStyles.SurfaceLabelStyleContourId(tmpStr));
                            }
                        }
                        XAttribute isVis = nodeElement.Attribute("IsVisible");
                        if (isVis != null)
                        {
                            UserIsVisible = bool.Parse(isVis.Value);
                        }
                    }
                    #endregion
                    #region Points
                    // Every child of Points is treated as a point, whatever its element name. A
                    // Points element with no children leaves the current points untouched.
                    if (nodeElement.Name == "Points")
                    {
                        List<IPoint> pts = new List<IPoint>();
                        if (nodeElement.HasElements)
                        {
                            foreach (var point in nodeElement.Elements())
                            {
                                // X and Y start at 0, so a missing or unparsable coordinate reads
                                // as 0 rather than failing.
                                IPoint newPoint = new Point(0, 0);
                                XAttribute x = point.Attribute("X");
                                XAttribute y = point.Attribute("Y");
                                XAttribute z = point.Attribute("Z");
                                if (x != null)
                                {
                                    // Invariant parsing is tried first, then current culture. For
                                    // example, "12.5" parses invariantly; "12,5" fails under
                                    // NumberStyles.Float, which has no thousands separator, and
                                    // then parses as 12.5 in a culture that uses a decimal comma.
                                    if (double.TryParse(x.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double xPos) || double.TryParse(x.Value, out xPos))
                                    {
                                        newPoint.X = xPos;
                                    }
                                }
                                if (y != null)
                                {
                                    if (double.TryParse(y.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double yPos) || double.TryParse(y.Value, out yPos))
                                    {
                                        newPoint.Y = yPos;
                                    }
                                }
                                if (z != null)
                                {
                                    if (double.TryParse(z.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double zPos) || double.TryParse(z.Value, out zPos))
                                    {
                                        newPoint.Z = zPos;
                                    }
                                }
                                pts.Add(newPoint);
                            }
                            // Goes through the Points setter, so on a bound group the parsed
                            // points are discarded.
                            Points = pts;
                        }
                    }
                    #endregion
                }
                // Consumes the wrapper's end tag so the caller's reader is positioned after this
                // object.
                reader.ReadEndElement();
            }
        }
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // The writer is already inside the wrapper element, and this attribute must be written
            // before the first child element opens. bool.ToString gives "True" or "False", which
            // ReadXml's bool.Parse reads back.
            writer.WriteAttributeString("LineIsVisible", ContourLineVisible.ToString());

            writer.WriteStartElement("Major");
            // Only style names are stored, so on reading they are resolved against the target
            // drawing's styles.
            writer.WriteAttributeString("Style", MajorStyle.Name);
            writer.WriteAttributeString("IsVisible", MajorIsVisible.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Minor");
            writer.WriteAttributeString("Style", MinorStyle.Name);
            writer.WriteAttributeString("IsVisible", MinorIsVisible.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("User");
            writer.WriteAttributeString("Style", UserStyle.Name);
            writer.WriteAttributeString("IsVisible", UserIsVisible.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Points");
            foreach (IPoint point in Points)
            {
                writer.WriteStartElement("Point");
                // The "#.0000" format uses the current culture and omits a leading zero: 0.5
                // becomes ".5000" and -3.25 becomes "-3.2500". ReadXml's fallback parse reads
                // comma-decimal output back in the same culture.
                writer.WriteAttributeString("X", point.X.ToString("#.0000"));
                writer.WriteAttributeString("Y", point.Y.ToString("#.0000"));
                // Z is written only when positive, so a zero or negative Z is omitted and reads
                // back as the point's default Z.
                if(point.Z > 0)
                {
                    writer.WriteAttributeString("Z", point.Z.ToString("#.0000"));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
