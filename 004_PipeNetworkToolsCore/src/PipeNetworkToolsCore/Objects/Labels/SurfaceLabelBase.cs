/*
 * Abstract base for labels that belong to a surface: subclasses supply a style, which XML
 * serialization skips, and a Create routine that builds the label for a given owner surface, while
 * both constructors pass straight to LabelBase.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Xml.Serialization;

namespace PipeNetworkToolsCore.Objects.Labels
{
    [Serializable]
    public abstract class SurfaceLabelBase : LabelBase
    {
        [XmlIgnore]
        public abstract IStyle Style { get; set; }
        public abstract bool Create(ISurface ownerSurface);

        protected SurfaceLabelBase(ObjectId labelId) :
            base(labelId)
        {
        }

        protected SurfaceLabelBase() :
            base()
        {
        }
    }
}
