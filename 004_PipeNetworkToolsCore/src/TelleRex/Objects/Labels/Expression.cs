/*
 * Holds a named expression with a format code and expression text, and converts it to and from an
 * Xrecord. Both directions use "Key=value" strings for ID, Desc, Name, Format and Content. The
 * list constructor reads the same keys without the equals sign, so a key renamed in one place must
 * be renamed in all three.
 */
using Autodesk.AutoCAD.DatabaseServices;
using CysaVia;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces.Collections;
using MELMEVEX_Resources.Interfaces.Labels;
using System;
using System.Collections.Generic;

namespace TelleRex.Objects.Labels {
    public class Expression : CollectibleBase, IExpression, ICloneable {
        #region Properties
        /// <summary>
        /// Default format code, kept when neither loader finds a Format entry.
        /// </summary>
        public int FormatResultAs { get; set; } = 7;
        public string ExpressionString { get; set; } = "";
        #endregion

        #region Constructors
        public Expression() { }

        public Expression(string name, string desc = "") {
            Name = name;
            Description = desc;
        }

        /// <summary>
        /// Keys must match exactly. Unknown keys are ignored and missing ones keep their defaults.
        /// A non-numeric ID or Format value makes the parse throw.
        /// </summary>
        public Expression(List<KeyValuePair<string, object>> data) {
            foreach (var kvp in data) {
                if (kvp.Key == "ID")
                    ID = long.Parse(kvp.Value.ToString());
                else if (kvp.Key == "Desc")
                    Description = kvp.Value.ToString();
                else if (kvp.Key == "Name")
                    Name = kvp.Value.ToString();
                else if (kvp.Key == "Format")
                    FormatResultAs = int.Parse(kvp.Value.ToString());
                else if (kvp.Key == "Content")
                    ExpressionString = kvp.Value.ToString();
            }
        }
        #endregion

        #region Methods
        public override object ToXRecord() {
            return (Xrecord)this;
        }

        public IProperty AsProperty() {
            return new Property(this, double.NaN);
        }
        #endregion

        #region Operators
        public static implicit operator Xrecord(Expression expression) {
            Xrecord xRecord = new Xrecord();
            ResultBuffer rb = new ResultBuffer();

            // Each field becomes one string under DXF group code 1000. Desc is written only when
            // it is non-empty, so reading back an expression with an empty description leaves
            // Description untouched by the reader.
            rb.Add(new TypedValue(1000, "ID=" + expression.ID.ToString()));

            if (!string.IsNullOrEmpty(expression.Description))
                rb.Add(new TypedValue(1000, "Desc=" + expression.Description));

            rb.Add(new TypedValue(1000, "Name=" + expression.Name));
            rb.Add(new TypedValue(1000, "Format=" + expression.FormatResultAs.ToString()));
            rb.Add(new TypedValue(1000, "Content=" + expression.ExpressionString));

            xRecord.Data = rb;

            return xRecord;
        }

        public static explicit operator Expression(Xrecord data) {
            Expression expression = new Expression();
            foreach (TypedValue dataEntry in data.Data) {
                string line = dataEntry.Value.ToString();
                // Only the prefix is stripped, so a value that contains '=' survives intact:
                // "Content=a=b" yields ExpressionString "a=b", and "Format=7" yields
                // FormatResultAs 7.
                if (line.StartsWith("ID="))
                    expression.ID = long.Parse(line.Substring("ID=".Length));
                else if (line.StartsWith("Desc="))
                    expression.Description = line.Substring("Desc=".Length);
                else if (line.StartsWith("Name="))
                    expression.Name = line.Substring("Name=".Length);
                else if (line.StartsWith("Format="))
                    expression.FormatResultAs = int.Parse(line.Substring("Format=".Length));
                else if (line.StartsWith("Content="))
                    expression.ExpressionString = line.Substring("Content=".Length);
            }

            return expression;
        }
        #endregion
    }
}
