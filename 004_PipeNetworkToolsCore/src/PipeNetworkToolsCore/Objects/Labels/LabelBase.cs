/*
 * Wraps a drawing label object and turns its content template into display text.
 * ProcessLabelContentString finds "<[...]>" tokens and hands each to RecursiveProcessProperties.
 * That method first asks ResolveProperty for a handler registered in PropertyResolvers; otherwise
 * it evaluates the first matching entry of Expressions that computes to a value. Expression text
 * has its {Name} placeholders replaced by recursively resolved property values. Function names,
 * pi, ! and & are then rewritten through the ExpressionResolvers table and EvaluateFunction, and
 * the final text is computed with DataTable.Compute. Both tables are filled during construction,
 * and Name and Description read the database object when there is an id and otherwise fall back to
 * the sa and sb fields.
 */
using Autodesk.AutoCAD.DatabaseServices;
using PipeNetworkTools;
using PipeNetworkToolsCore.Classes;
using CysaVia;
using TelleRex.Objects.Labels;
using MELMEVEX_Resources.Enums;
using MELMEVEX_Resources.Interfaces;
using MELMEVEX_Resources.Interfaces.Labels;
using MELMEVEX_Resources.Interfaces.Styles;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DataTable = System.Data.DataTable;

namespace PipeNetworkToolsCore.Objects.Labels
{
    /// <summary>
    /// Equality and ordering both rest on ID, the numeric value of the object's database handle, so
    /// two wrappers built on the same drawing object compare equal.
    /// </summary>
    [Serializable]
    public abstract class LabelBase : DBObject, ILabelBase, IEntity, IComparable, IEquatable<LabelBase>, IComparable<LabelBase>
    {
        #region Fields

        protected ISurface _owner;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Equal only when other is non-null and carries the same ID; a null argument gives false
        /// rather than throwing.
        /// </summary>
        public bool Equals(LabelBase other)
        {
            return other != null && ID == other.ID;
        }

        /// <summary>
        /// Any non-LabelBase object becomes null through the as cast and so compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as LabelBase);
        }

        #endregion Methods

        #region IComparable implementations

        /// <summary>
        /// Orders by ID only when both IDs are positive; if either is zero or negative the pair
        /// counts as equal. For example, IDs 5 and 9 give -1, while 0 and 9 give 0. The single
        /// &amp; evaluates both sides, so other must not be null.
        /// </summary>
        public int CompareTo(LabelBase other)
        {
            if (ID > 0 & other.ID > 0)
            {
                if (ID < other.ID)
                    return -1;

                if (ID > other.ID)
                    return 1;

                return 0;
            }

            return 0;
        }

        #endregion IComparable implementations

        #region IEntity implementations

        /// <summary>
        /// Read from ObjectId on every call rather than cached, so it always follows the id the
        /// base object currently holds.
        /// </summary>
        public long ID { get { return ObjectId.Handle.Value; } }

        /// <summary>
        /// The label's style name.
        /// </summary>
        public virtual string Name
        {
            // With a database id, opens the object read-only inside a transaction and reads the
            // Civil label's StyleName. If the object is not a Civil label, the cast yields null,
            // the access throws, and the catch leaves the result empty. Without an id, the sa
            // field is returned.
            get
            {
                string retVal = "";
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        var o = tr.GetObject(ObjectId, OpenMode.ForRead);
                        var ent = o as Autodesk.Civil.DatabaseServices.LabelBase;
                        try
                        {
                            retVal = ent.StyleName;
                        }
                        catch (Exception) { }
                    });
                }
                else
                {
                    retVal = this.sa;
                }

                return retVal;
            }
        }

        /// <summary>
        /// The label's description.
        /// </summary>
        public virtual string Description
        {
            // Same lookup as Name, but it reads Description and falls back to sb. No try/catch
            // surrounds the read here, so an exception from it leaves the getter.
            get
            {
                string retVal = "";
                if (!ObjectId.IsNull)
                {
                    AutoCAD.UsingTransactionCommit(AutoCAD.Active.Database, (tr) =>
                    {
                        var o = tr.GetObject(ObjectId, OpenMode.ForRead);
                        var ent = o as Autodesk.Civil.DatabaseServices.LabelBase;
                        retVal = ent.Description;
                    });
                }
                else
                {
                    retVal = this.sb;
                }

                return retVal;
            }
        }

        #endregion IEntity implementations
        public virtual double Rotation { get; set; }

        /// <summary>
        /// Excluded from XML serialization, as is DraggedLocation below.
        /// </summary>
        [XmlIgnore]
        public virtual IPoint InsertionLocation { get; set; }

        [XmlIgnore]
        public virtual IPoint DraggedLocation { get; set; }

        public virtual LabelType Type { get; set; }

        public virtual IStyle Style { get; set; }

        /// <summary>
        /// Property definitions this label knows. ResolveProperty matches codes against their
        /// names, and expression placeholders {Name} look them up here by exact name.
        /// </summary>
        public List<IProperty> Properties { get; set; } = new List<IProperty>();

        /// <summary>
        /// Named expressions. A token is matched to one when the text after the token's first two
        /// characters starts with the expression's Name.
        /// </summary>
        public List<IExpression> Expressions { get; set; } = new List<IExpression>();

        /// <summary>
        /// Maps a property name to the handler that turns a full property code into its value text.
        /// RegisterDefaultHandlers adds none, so unless other code registers entries,
        /// ResolveProperty finds nothing.
        /// </summary>
        protected Dictionary<string, PropertyHandler> PropertyResolvers { get; private set; } = new();

        /// <summary>
        /// Receives the whole code that matched, not only the property name, and returns the value
        /// text.
        /// </summary>
        protected delegate string PropertyHandler(string propertyCode);

        /// <summary>
        /// Keys are prefixes tested at each position of an expression string. The handler returns
        /// the whole rewritten string, not just the replacement for its own match.
        /// </summary>
        protected Dictionary<string, ExpressionHandler> ExpressionResolvers { get; private set; } = new();

        /// <summary>
        /// curPos is the index where the key matched; function handlers use it to find the
        /// parentheses that follow.
        /// </summary>
        protected delegate string ExpressionHandler(string expression, int curPos);

        /// <summary>
        /// Fallback values returned by Name and Description when ObjectId is null.
        /// </summary>
        protected string sa = "";
        protected string sb = "";

        #region Constructors

        /// <summary>
        /// Both constructors run PopulatePropertiesExpressions and then RegisterDefaultHandlers.
        /// Because these are virtual calls from a base constructor, derived overrides run before
        /// any derived constructor body, so they cannot rely on fields that body sets.
        /// </summary>
        protected LabelBase(ObjectId labelId) : base(labelId)
        {
            PopulatePropertiesExpressions();
            RegisterDefaultHandlers();
        }

        /// <summary>
        /// For a wrapper with no database object behind it, Name and Description fall back to sa
        /// and sb.
        /// </summary>
        protected LabelBase()
        {
            PopulatePropertiesExpressions();
            RegisterDefaultHandlers();
        }

        #endregion Constructors

        /// <summary>
        /// Generally populated in the constructor, after construction, expects Style to be not null
        /// </summary>
        protected virtual void PopulatePropertiesExpressions() { }

        /// <summary>
        /// Fills ExpressionResolvers. Function keys end in '(' so that, for example, the scan at
        /// the start of COSH( does not match COS(, which needs '(' right after COS; the same holds
        /// for LOG/LOG10, POW/POW10 and ROUND/ROUNDDOWN. An override that skips the base call loses
        /// all these entries.
        /// </summary>
        protected virtual void RegisterDefaultHandlers()
        {
            // IF is keyed without '(' and uses the multi-argument overload. The first argument's
            // computed text must parse as a boolean (Compute of 3>2 gives True), or NaN is written
            // in place of the call. With only two arguments, args[2] is out of range;
            // EvaluateFunction catches that and leaves the text as it was.
            this.ExpressionResolvers["IF"] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                if (!bool.TryParse(args[0], out bool param))
                {
                    return double.NaN;
                }
                if (param)
                {
                    return double.Parse(args[1]);
                }
                return double.Parse(args[2]);
            });

            // Single-argument functions: EvaluateFunction computes the text inside the parentheses
            // to a number, applies the lambda and writes the result back in place of the whole
            // call.
            this.ExpressionResolvers["ABS("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Abs(x);
            });

            this.ExpressionResolvers["ACOS("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Acos(x);
            });

            this.ExpressionResolvers["ASIN("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Asin(x);
            });

            this.ExpressionResolvers["ATAN("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Atan(x);
            });

            this.ExpressionResolvers["CEIL("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Ceiling(x);
            });

            this.ExpressionResolvers["COS("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Cos(x);
            });

            this.ExpressionResolvers["COSH("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Cosh(x);
            });

            // COT, CSC, CSCH, SEC and SECH are computed as reciprocals; a zero denominator gives
            // infinity in double arithmetic rather than an exception.
            this.ExpressionResolvers["COT("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return 1 / Math.Tan(x);
            });

            this.ExpressionResolvers["CSC("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return 1 / Math.Sin(x);
            });

            this.ExpressionResolvers["CSCH("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return 1 / Math.Sinh(x);
            });

            // Angle unit conversions delegate to GenMath.
            this.ExpressionResolvers["DEG2GRD("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return GenMath.DegreesToGrads(x);
            });

            this.ExpressionResolvers["DEG2RAD("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return GenMath.DegreesToRadians(x);
            });

            this.ExpressionResolvers["EXP("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Exp(x);
            });

            this.ExpressionResolvers["FLOOR("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Floor(x);
            });
            this.ExpressionResolvers["GRD2DEG("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return GenMath.GradsToDegrees(x);
            });

            this.ExpressionResolvers["GRD2RAD("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return GenMath.GradsToRads(x);
            });

            this.ExpressionResolvers["LOG("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Log(x);
            });

            this.ExpressionResolvers["LOG10("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Log10(x);
            });

            this.ExpressionResolvers["POW10("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                // This computes 10 to the power x.
                return Math.Pow(10, x);
            });

            this.ExpressionResolvers["RAD2DEG("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return GenMath.RadiansToDegrees(x);
            });

            this.ExpressionResolvers["RAD2GRD("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return GenMath.RadiansToGrads(x);
            });

            // Math.Round with no digit count rounds to the nearest integer and sends halves to the
            // even neighbour, so 2.5 gives 2 and 3.5 gives 4.
            this.ExpressionResolvers["ROUND("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Round(x);
            });

            this.ExpressionResolvers["SEC("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return 1 / Math.Cos(x);
            });

            this.ExpressionResolvers["SECH("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return 1 / Math.Cosh(x);
            });

            this.ExpressionResolvers["SIN("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Sin(x);
            });

            this.ExpressionResolvers["SINH("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Sinh(x);
            });

            // SQR squares its argument, unlike SQRT: SQR(3) gives 9.
            this.ExpressionResolvers["SQR("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return x * x;
            });

            this.ExpressionResolvers["SQRT("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Sqrt(x);
            });

            this.ExpressionResolvers["TAN("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Tan(x);
            });

            this.ExpressionResolvers["TANH("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Tanh(x);
            });

            // TRUNC drops the fraction toward zero, so -2.7 gives -2, whereas FLOOR gives -3.
            this.ExpressionResolvers["TRUNC("] = (string expr, int pos) => EvaluateFunction(expr, pos, (x) =>
            {
                return Math.Truncate(x);
            });

            // Two-argument functions split the parenthesised text on commas and compute each part.
            // ATAN2 takes y first and x second, as Math.Atan2 does.
            this.ExpressionResolvers["ATAN2("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                return Math.Atan2(double.Parse(args[0]), double.Parse(args[1]));
            });

            // The result's sign follows the dividend, so FMOD(-5,3) gives -2.
            this.ExpressionResolvers["FMOD("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                // The % operator truncates the quotient, so FMOD(5,3) gives 2.
                return double.Parse(args[0]) % double.Parse(args[1]);
            });

            this.ExpressionResolvers["MAX("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                return Math.Max(double.Parse(args[0]), double.Parse(args[1]));
            });

            this.ExpressionResolvers["MIN("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                return Math.Min(double.Parse(args[0]), double.Parse(args[1]));
            });

            this.ExpressionResolvers["POW("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                return Math.Pow(double.Parse(args[0]), double.Parse(args[1]));
            });

            // ROUNDDOWN and ROUNDUP pass the second argument as an integer digit count to
            // GenMath.Round with false or true. A non-integer second argument such as 2.5 makes
            // int.Parse throw, and the call is left unevaluated.
            this.ExpressionResolvers["ROUNDDOWN("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                return GenMath.Round(double.Parse(args[0]), int.Parse(args[1]), false);
            });

            this.ExpressionResolvers["ROUNDUP("] = (string expr, int pos) => EvaluateFunction(expr, pos, Array.Empty<string>(), (args) =>
            {
                return GenMath.Round(double.Parse(args[0]), int.Parse(args[1]), true);
            });

            // Replaces every 'pi' in the whole string, not only the one at pos, so any other text
            // containing those two letters is rewritten as well.
            this.ExpressionResolvers["pi"] = (string expr, int pos) =>
            {
                // PI is written with the invariant culture so that the later Compute reads it as
                // one number.
                return expr.Replace("pi", Math.PI.ToString(CultureInfo.InvariantCulture));
            };

            // Rewrites the symbols into the words DataTable expressions use for logical not and
            // and; all occurrences are replaced at once.
            this.ExpressionResolvers["!"] = (string expr, int pos) =>
            {
                return expr.Replace("!", "Not");
            };

            this.ExpressionResolvers["&"] = (string expr, int pos) =>
            {
                return expr.Replace("&", "And");
            };
        }

        /// <summary>
        /// Scans for '&lt;[' and takes the text from there through one character past the next ']',
        /// so a token written as &lt;[Name]&gt; includes its closing '&gt;'. For example, in
        /// 'L=&lt;[Len]&gt;m' the token at i=2 has j=7 and spans '&lt;[Len]&gt;'. A result equal to
        /// the token becomes '???'; an empty result leaves the token in place and the scan moves
        /// on.
        /// </summary>
        public virtual string ProcessLabelContentString(string labelContent)
        {
            string retVal = labelContent;

            try
            {
                int i = 0;
                bool replaced = false;
                // Stops two characters short of the end, since a token needs '<[' plus more. After
                // any replacement, i resets to 0 so the replaced text is rescanned from the start.
                while (i < retVal.Length - 2)
                {
                    if (retVal.Substring(i, 2) == "<[")
                    {
                        // If no ']' follows, j is -1 and Substring throws; the outer catch then
                        // returns the string as processed so far.
                        int j = retVal.IndexOf(']', i);
                        string pC = retVal.Substring(i, j - i + 2);

                        _ = string.Empty;

                        string valResult = RecursiveProcessProperties(pC);
                        if (!string.IsNullOrEmpty(valResult))
                        {
                            if (valResult == pC)
                            {
                                // string.Replace swaps every copy of the token, so repeated tokens
                                // are resolved only once.
                                retVal = retVal.Replace(pC, "???");
                            }
                            else
                            {
                                retVal = retVal.Replace(pC, valResult);
                            }

                            replaced = true;
                        }
                    }

                    if (replaced)
                    {
                        i = 0;
                        replaced = false;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Writes a single ASCII string entry made of 'ID=' plus the handle value, for example
        /// ID=1234; no other label data goes into the record.
        /// </summary>
        public static implicit operator Xrecord(LabelBase label)
        {
            Xrecord xRec = new Xrecord();
            ResultBuffer resultBuffer = new ResultBuffer();

            resultBuffer.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, "ID=" + label.ID.ToString()));

            xRec.Data = resultBuffer;
            return xRec;
        }

        /// <summary>
        /// Returns the Xrecord from the implicit conversion, typed as object.
        /// </summary>
        public object ToXRecord()
        {
            return (Xrecord)this;
        }

        /// <summary>Retrieve property value</summary>
        protected virtual IProperty ResolveProperty(string propCode)
        {
            // Takes the first property, in list order, whose Name appears anywhere in the code and
            // that has a registered handler; the handler receives the full code. A short name that
            // is contained in a longer one can therefore match first. Returns null when no
            // property qualifies.
            IProperty tempProp = null;

            foreach (IProperty property in this.Properties)
            {
                if (propCode.Contains(property.Name) && this.PropertyResolvers.TryGetValue(property.Name, out var pc))
                {
                    tempProp = new TelleRex.Objects.Labels.Property(pc(propCode), propCode);
                    break;
                }
            }

            return tempProp;
        }

        /// <summary>Retrieve expression value</summary>
        protected virtual string ResolveExpression(string expression)
        {
            // Unlike RecursiveProcessProperties, every matching expression in the list is
            // evaluated in turn, and each later name test runs against retVal as already replaced
            // by the previous result. Substring(2) skips the token's leading '<['; on text shorter
            // than two characters it throws, and the catch skips that expression.
            string retVal = expression;
            foreach (IExpression ex in this.Expressions)
            {
                try
                {
                    if (retVal.Substring(2).StartsWith(ex.Name))
                    {
                        string resolved = string.Empty;
                        string prop = string.Empty;
                        string expressionString = ex.ExpressionString;
                        // The loop runs over the text as it is rewritten, so after a substitution
                        // the later positions index into the new text.
                        for (int i = 0; i < expressionString.Length; i++)
                        {
                            if (expressionString.Substring(i, 1) == "{")
                            {
                                // Without a closing '}', endpos is -1, Substring throws, and the
                                // catch abandons this expression.
                                int endpos = expressionString.IndexOf("}", i);
                                // The slice runs from '{' through the matching '}'.
                                prop = expressionString.Substring(i, endpos - i + 1);
                                string p = prop.TrimStart('{').TrimEnd('}');
                                IProperty tempP = null;
                                foreach (IProperty pro in this.Properties)
                                {
                                    if (pro.Name == p)
                                    {
                                        tempP = pro;
                                        break;
                                    }
                                }

                                // A placeholder whose name matches no property stays in the text
                                // as written.
                                if (tempP is not null)
                                {
                                    resolved = this.RecursiveProcessProperties(tempP.Code);
                                    expressionString = expressionString.Replace(prop, resolved);
                                }
                            }

                            // At the same i, the resolver table is tried next. The first key in
                            // dictionary order that starts at that position rewrites the whole
                            // string, and the other keys are skipped for this position.
                            foreach (var expressionResolver in ExpressionResolvers)
                            {
                                if(expressionString.Substring(i).StartsWith(expressionResolver.Key))
                                {
                                    resolved = expressionResolver.Value.Invoke(expressionString, i);
                                    expressionString = resolved;
                                    break;
                                }
                            }
                        }

                        // DataTable.Compute evaluates the substituted text as a data-column
                        // expression.
                        DataTable dt = new DataTable();
                        // Compute evaluates the text with no filter; the boxed result can be a
                        // number, a boolean or a string, and an unparsable expression throws into
                        // the catch.
                        var val = dt.Compute(expressionString, "");

                        // The != here compares references, so any computed value replaces retVal.
                        if (val != retVal as object)
                        {
                            retVal = val.ToString();
                        }
                    }
                }
                catch (Exception) { }
            }

            return retVal;
        }

        /// <summary>
        /// Resolves one token. A direct property match wins; otherwise the first expression whose
        /// name matches and whose computation yields a non-null value supplies the result. When
        /// nothing resolves, the code comes back unchanged, which ProcessLabelContentString turns
        /// into '???'.
        /// </summary>
        public string RecursiveProcessProperties(string propCode)
        {
            bool process = true;
            string retVal = propCode;

            //Code resolution - if the code is a simple label property return it
            try
            {
                // Exceptions from ResolveProperty or its handler are swallowed, and the expression
                // lookup runs instead.
                IProperty tempProp = this.ResolveProperty(propCode);
                if (tempProp is not null)
                {
                    retVal = retVal.Replace(propCode, tempProp.Value);
                    return retVal;
                }
            }
            catch (Exception) { }

            if (process)
            {
                process = false;
                foreach (IExpression ex in this.Expressions)
                {
                    try
                    {
                        if (retVal.Substring(2).StartsWith(ex.Name))
                        {
                            string resolved = ex.ExpressionString;
                            string ec = ex.ExpressionString;

                            IProperty tempProp = null;

                            string expressionString = ex.ExpressionString.Clone() as string;
                            for (int i = 0; i < expressionString.Length; i++)
                            {
                                if (expressionString.Substring(i, 1) == "{")
                                {
                                    // Without a closing '}', Substring throws and the catch moves
                                    // on to the next expression.
                                    int endpos = expressionString.IndexOf("}", i);
                                    // The slice runs from '{' through the matching '}', so the
                                    // trims isolate the name.
                                    ec = expressionString.Substring(i, endpos - i + 1);

                                    string p = ec.TrimStart('{').TrimEnd('}');
                                    tempProp = null;
                                    foreach (IProperty pro in this.Properties)
                                    {
                                        if (pro.Name == p)
                                        {
                                            tempProp = pro;
                                            // Before recursing, every 'P' followed by one digit in
                                            // the property's code is rewritten as 'P8'; for
                                            // example, a code containing P3 is passed to
                                            // UpdateValues with P8. The object is the shared entry
                                            // in Properties, so whatever UpdateValues changes
                                            // stays on it for later lookups.
                                            string propValueReplaceString = Regex.Replace(tempProp.Code, "P\\d", "P8");
                                            tempProp.UpdateValues(propValueReplaceString);
                                            break;
                                        }
                                    }

                                    if (tempProp is not null)
                                    {
                                        // The property's code is resolved the same way as a
                                        // top-level token, so that code may itself name a property
                                        // or another expression.
                                        resolved = this.RecursiveProcessProperties(tempProp.Code);
                                        expressionString = expressionString.Replace(ec, resolved);
                                    }
                                }
                                // Function, pi and operator rewriting at this position works the
                                // same way as in ResolveExpression.
                                foreach (var expressionResolver in ExpressionResolvers)
                                {
                                    if(expressionString.Substring(i).StartsWith(expressionResolver.Key))
                                    {
                                        resolved = expressionResolver.Value(expressionString, i);
                                        expressionString = resolved;
                                        break;
                                    }
                                }
                            }

                            DataTable dt = new DataTable();
                            object val = null;
                            // A failed Compute only leaves val null, so the next matching
                            // expression is tried.
                            try
                            {
                                val = dt.Compute(expressionString, "");
                            }
                            catch (Exception) { }

                            if (val is not null && val != retVal as object)
                            {
                                // Numeric text is parsed back to double so Property receives a
                                // number; other results, such as True from a comparison, are
                                // passed as text.
                                if (GenMath.IsNumeric(val.ToString()))
                                {
                                    tempProp = new TelleRex.Objects.Labels.Property(double.Parse(val.ToString()), propCode);
                                }
                                else
                                {
                                    tempProp = new TelleRex.Objects.Labels.Property(val.ToString(), propCode);
                                }
                                retVal = retVal.Replace(propCode, tempProp.Value);

                                process = false;
                                // The first expression that yields a value ends the search.
                                break;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Resolves against this label's own Properties and Expressions. Placeholders inside
        /// expressions are looked up in PipeCrossingLabelProperties instead, and their codes are
        /// resolved through the single-argument overload.
        /// </summary>
        public virtual string RecursiveProcessProperties(string propCode, List<IProperty> properties, ExpressionsCollection expressions)
        {
            bool process = true;
            string retVal = propCode;

            // ResolveProperty is called once per property entry with the same code, and the first
            // non-null result ends the loop. With an empty Properties list it is never called, and
            // the expression lookup follows.
            foreach (IProperty property in this.Properties)
            {
                try
                {
                    IProperty tempProp = this.ResolveProperty(propCode);
                    if (tempProp is not null)
                    {
                        retVal = retVal.Replace(propCode, tempProp.Value);
                        process = false;
                        break;
                    }
                }
                catch (Exception) { }
            }

            if (process)
            {
                process = false;
                foreach (IExpression ex in this.Expressions)
                {
                    try
                    {
                        if (retVal.Substring(2).StartsWith(ex.Name))
                        {
                            string resolved = string.Empty;
                            string prop = string.Empty;
                            IProperty tempProp = null;

                            string expressionString = ex.ExpressionString;
                            for (int i = 0; i < expressionString.Length; i++)
                            {
                                if (expressionString.Substring(i, 1) == "{")
                                {
                                    int endpos = expressionString.IndexOf("}", i);
                                    // The slice runs from '{' through the matching '}'.
                                    prop = expressionString.Substring(i, endpos - i + 1);

                                    string strProperty = prop.TrimStart('{').TrimEnd('}');
                                    tempProp = null;
                                    foreach (IProperty property in TelleRex.Objects.Labels.LabelStylePropertyLists.PipeCrossingLabelProperties)
                                    {
                                        if (property.Name == strProperty)
                                        {
                                            tempProp = property;
                                            break;
                                        }
                                    }

                                    if (tempProp is not null)
                                    {
                                        resolved = this.RecursiveProcessProperties(tempProp.Code);
                                        expressionString = expressionString.Replace(prop, resolved);
                                    }
                                }

                                foreach (var exressionResolver in ExpressionResolvers)
                                {
                                    if(expressionString.Substring(i).StartsWith(exressionResolver.Key))
                                    {
                                        resolved = exressionResolver.Value(expressionString, i);
                                        expressionString = resolved;
                                        break;
                                    }
                                }
                            }

                            // Unlike the single-argument overload, Compute is not guarded here; a
                            // failure lands in the per-expression catch, and the next expression
                            // is tried.
                            DataTable dt = new DataTable();
                            var val = dt.Compute(expressionString, "");
                            if (val != retVal as object)
                            {
                                if (GenMath.IsNumeric(val.ToString()))
                                {
                                    tempProp = new TelleRex.Objects.Labels.Property(double.Parse(val.ToString()), propCode);
                                }
                                else
                                {
                                    tempProp = new TelleRex.Objects.Labels.Property(val.ToString(), propCode);
                                }
                                retVal = retVal.Replace(propCode, tempProp.Value);

                                process = false;
                                break;
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }

            return retVal;
        }

        #region HelperFunctions

        /// <summary>
        /// Takes the argument between the first '(' and the first ')' at or after curExpPos,
        /// resolves it as a property code, computes it and replaces the whole call with the result.
        /// For example, '2*SQRT(16)+1' at position 2 gives the argument '16'. Compute gives 16 and
        /// the lambda gives 4, so 'SQRT(16)' is replaced and the text becomes '2*4+1'.
        /// </summary>
        public virtual string EvaluateFunction(string expressionString, int curExpPos, Func<double, double> action)
        {
            try
            {
                var angleBegin = expressionString.IndexOf("(", curExpPos) + 1;
                var angleEnd = expressionString.IndexOf(")", curExpPos);
                var parameter = expressionString.Substring(angleBegin, angleEnd - angleBegin);

                var processedParameter = this.RecursiveProcessProperties(parameter);

                DataTable dt = new DataTable();
                var val = dt.Compute(processedParameter, "");

                // A DBNull result leaves the text unchanged, and any parse or compute exception
                // does the same through the catch.
                if (val != DBNull.Value)
                {
                    double res = double.Parse(val.ToString());
                    double xRes = action.Invoke(res);

                    parameter = expressionString.Substring(curExpPos, angleEnd - curExpPos + 1);
                    // The invariant culture keeps '.' as the decimal separator, so the later
                    // Compute reads the number as one value. Replace swaps every identical call in
                    // the text, so two copies of SQRT(16) both become 4.
                    expressionString = expressionString.Replace(parameter, xRes.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception) { }
            return expressionString;
        }

        /// <summary>
        /// Splits the argument text on commas. With fewer than two parts, p[1] throws and the call
        /// is left unevaluated, and any part past the third is ignored. Each part is resolved and
        /// computed separately, and the results' text goes to the lambda.
        /// </summary>
        public virtual string EvaluateFunction(string expressionString, int curExpPos, string[] parameters, Func<string[], double> action)
        {
            try
            {
                var angleBegin = expressionString.IndexOf("(", curExpPos) + 1;
                var angleEnd = expressionString.IndexOf(")", curExpPos);
                var parameter = expressionString.Substring(angleBegin, angleEnd - angleBegin);

                string[] p = parameter.Split(',');

                var processedParam0 = this.RecursiveProcessProperties(p[0]);
                var processedParam1 = this.RecursiveProcessProperties(p[1]);
                var processedParam2 = p.Length == 3 ? this.RecursiveProcessProperties(p[2]) : null;

                DataTable dt = new DataTable();
                var val0 = dt.Compute(processedParam0, "");
                var val1 = dt.Compute(processedParam1, "");
                object val2 = processedParam2 is not null ? dt.Compute(processedParam2, "") : null;

                // If val2 has something for it, call the 3rd arg
                if(val0 != DBNull.Value & val1 != DBNull.Value & val2 == null)
                {
                    // With two arguments val2 stays null and only two strings reach the lambda;
                    // for example, MAX(2,7) is replaced by 7.
                    string[] res = { val0.ToString(),  val1.ToString() };
                    double xRes = action.Invoke(res);

                    parameter = expressionString.Substring(curExpPos, angleEnd - curExpPos + 1);
                     expressionString = expressionString.Replace(parameter, xRes.ToString(CultureInfo.InvariantCulture));
                }
                else if(val0 != DBNull.Value & val1 != DBNull.Value & val2 != DBNull.Value)
                {
                    string[] res = { val0.ToString(),  val1.ToString(), val2.ToString() };
                    double xRes = action.Invoke(res);

                    parameter = expressionString.Substring(curExpPos, angleEnd - curExpPos + 1);
                     expressionString = expressionString.Replace(parameter, xRes.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception) { }
            return expressionString;
        }

        #endregion // Helper Functions
    }
}
