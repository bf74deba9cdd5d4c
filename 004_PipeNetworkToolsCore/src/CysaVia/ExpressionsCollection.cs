/*
 * Stores label Expression objects in the drawing under one key, relying on the base class for
 * reading records. CollectibleKeys pairs that key with the Expression type.
 * ConvertXrecordDataToCollectible turns each record's key/value data into an Expression.
 * ReadFromDrawing(string) narrows the base read to Expression instances. Construction also seeds a
 * default expression for drawings measured in feet.
 */
using System.Collections.Generic;
using System.Linq;
using TelleRex.Objects.Labels;
using MELMEVEX_PipeNetworkResources.Modules;
using MELMEVEX_Resources.Interfaces.Collections;

namespace CysaVia
{
    /// <summary>
    /// Style collection for label expressions stored in the drawing under the key
    /// "Melmevex_PipeCrossingLabelExpressions".
    /// </summary>
    public class ExpressionsCollection : PnptStyleCollectionBase
    {
        /// <summary>
        /// A new list is built on every access, so changing the returned list does not change the
        /// collection's keys.
        /// </summary>
        public override List<KeyValuePair<string, System.Type>> CollectibleKeys => new()
        {
            new KeyValuePair<string, System.Type>("Melmevex_PipeCrossingLabelExpressions", typeof(Expression))
        };
        public ExpressionsCollection() : base("Melmevex_PipeCrossingLabelExpressions")
        {
            CreateDefaultExpressions();
        }

        public List<ICollectible> ReadFromDrawing(string keyName)
        {
            List<ICollectible> returnValue = new List<ICollectible>();

            // Any other key gives an empty list, never null.
            if (keyName == "Melmevex_PipeCrossingLabelExpressions")
                returnValue = ReadFromDrawing().Where(s => s.GetType() == typeof(Expression)).ToList();

            return returnValue;
        }

        protected override ICollectible ConvertXrecordDataToCollectible(List<KeyValuePair<string, object>> data, KeyValuePair<string, System.Type> contentKeyPair)
        {
            ICollectible returnValue = null;
            // Records under any other key become a plain CollectibleBase, so a non-null value is
            // always returned.
            if (contentKeyPair.Key == "Melmevex_PipeCrossingLabelExpressions")
            {
                returnValue = new Expression(data);
            }
            else
            {
                returnValue = new CollectibleBase();
            }
            return returnValue;
        }

        public override ICollectible NewCollectible(string collectibleName = "")
        {
            // The name defaults to an empty string, and the new Expression is not added to the
            // collection here.
            Expression returnValue = new Expression();
            ((ICollectible)returnValue).Name = collectibleName;
            return returnValue;
        }

        private void CreateDefaultExpressions()
        {
            // Looking up by name avoids adding a second copy when an entry with this name is
            // already present.
            Expression existingExpression = this.FirstOrDefault(x => x.Name == "SeparationDecimalAsInches") as Expression;
            
            // Only drawings in feet get this default; for any other unit nothing is added.
            if (Globals.Drawing.UnitIsFeet)
            {
                if (existingExpression == null)
                {
                    Expression toInches = new Expression("SeparationDecimalAsInches", "Provides the decimal value of the separation distance in inch format.");
                    // Keeps the fractional part of the separation and scales it by 12. For
                    // example, 5.25 ft gives FLOOR 5, so 0.25 × 12 = 3 inches.
                    toInches.ExpressionString = "({Separation Distance} - FLOOR({Separation Distance}))*12";
                    Add(toInches); // if it does not exist, add it.
                }
            }
        }
    }
}
