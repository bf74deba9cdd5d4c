using System;
using System.Collections.Generic;
using MELMEVEX_Resources.Interfaces.Collections;

namespace CysaVia
{
    /// <summary>
    /// Shared access point for the label style collections of the active drawing, each created on
    /// first read.
    /// </summary>
    public static class StylesCollections
    {
        private static CrossingLabelStylesCollection _crossingLabelStylesCollection;

        public static CrossingLabelStylesCollection CrossingLabelStylesCollection =>
            _crossingLabelStylesCollection ??= new CrossingLabelStylesCollection();

        /// <summary>Starts new collections, read again from the (newly) active drawing.</summary>
        public static void LoadCollections()
        {
            _crossingLabelStylesCollection = new CrossingLabelStylesCollection();
        }
    }

    /// <summary>
    /// The crossing label styles, stored in the drawing under "Melmevex_PipeCrossingLabelStyles".
    /// </summary>
    public class CrossingLabelStylesCollection : PnptStyleCollectionBase
    {
        private const string key = "Melmevex_PipeCrossingLabelStyles";

        public override List<KeyValuePair<string, Type>> CollectibleKeys => new List<KeyValuePair<string, Type>>
        {
            new KeyValuePair<string, Type>(key, typeof(CrossingLabelStyle))
        };

        public CrossingLabelStylesCollection() : base(key)
        {
        }

        protected override ICollectible ConvertXrecordDataToCollectible(List<KeyValuePair<string, object>> data, KeyValuePair<string, Type> contentKeyPair)
        {
            return new CrossingLabelStyle(data);
        }
    }
}
