/*
 * Assembles the properties offered for pipe crossing label styles. Each read builds a new list. It
 * first reads the expressions stored in the drawing under one fixed key and turns each one into a
 * property through IExpression.AsProperty. It then appends a fixed run of built-in
 * LabelStylePropertyType entries. Every built-in entry starts with the value double.NaN, so none
 * of them carries a computed value yet.
 */
using Autodesk.AutoCAD.DatabaseServices;
using CysaVia;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using System.Collections.Generic;

namespace TelleRex.Objects.Labels {
    public static class LabelStylePropertyLists {
        /// <summary>
        /// The getter allocates a new list and queries the drawing on every access. Callers can
        /// therefore add or remove entries without affecting later reads, but each access repeats
        /// the read, so keep the result in a local variable when it is used more than once.
        /// </summary>
        public static List<IProperty> PipeCrossingLabelProperties {
            get {
                var returnValue = new List<IProperty>();

                // Expression-based properties come first, which shifts the built-in entries by the
                // number of stored expressions. With two expressions in the drawing, those two
                // fill indexes 0 and 1, and AngleOfIntersection lands at index 2.
                foreach (IExpression expression in CysaVia.CysaVia.ExpressionsCollection.ReadFromDrawing("Melmevex_PipeCrossingLabelExpressions")) {
                    returnValue.Add(expression.AsProperty());
                }

                // The order of these 38 additions is the order callers see. Inserting a type in
                // the middle moves every later entry one index up, so add new types after
                // StructureReferenceName to keep existing positions.
                returnValue.Add(new Property(LabelStylePropertyType.AngleOfIntersection, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.AppparentIntersectionX, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.AppparentIntersectionY, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.AppparentIntersectionZ, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ApparentIntersectionInX, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ApparentIntersectionInY, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ApparentIntersectionInZ, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CentralAngleElement, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ChannelRadiusEnd, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverDepth, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverDepthMax, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverDepthMin, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverElevation, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverElevMax, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverElevMin, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.CoverType, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.DetachmentType, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.Diameter, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.DiameterInternal, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.DiameterNominal, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.DiameterWall, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ElementLength, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ElementMaterial, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.EndDepth, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.EndElevation, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.Flowrate, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.HydraulicElementType, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.ElevationInElement, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.MaterialDesignation, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.OmegaEnd, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.OmegaStart, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.PointCorrectedElevationBtm, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.PointCorrectedElevationMid, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.PointCorrectedElevationTop, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.PointName, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.Radius, double.NaN));
                returnValue.Add(new Property(LabelStylePropertyType.Slope, double.NaN));
                // StructureReferenceName is the last fixed entry. With n stored expressions it
                // sits at index n + 37, and the list holds n + 38 items; for n = 2 that is index
                // 39 of 40.
                returnValue.Add(new Property(LabelStylePropertyType.StructureReferenceName, double.NaN));

                return returnValue;
            }
        }
    }
}
