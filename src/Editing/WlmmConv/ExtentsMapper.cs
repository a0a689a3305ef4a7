/*
 * Looks up the gadget template for one extent in an embedded XML map and evaluates the formulas
 * inside it against that extent's values. GetNeeGadgets picks the express or advanced map by
 * project mode, finds the matching ExtentSet and Extent, and hands the Extent subtree to
 * NeeGadgetSet.ReadXml together with a Formulacalculator. Whenever a formula names a %variable%,
 * the calculator raises OnVariableFound, and fc_OnVariableFound answers it from the ExtentInfo
 * held in _extentInfo, so that field must be set before parsing starts. Formulas are prefix calls
 * such as $ADD(%Duration%, 2), whose two operands may nest further calls.
 */
using System;
using SelleVan.Common;
using System.Xml;
using SelleVan.AssetsManager;
using SelleVan.Resource;
using SelleVan.Movie.Interface;
using SelleVan.AssetsManager.Description;
using System.Globalization;
using System.IO;

namespace SelleVan.Editing.WlmmConv
{
    internal class ExtentsMapper
    {
        /// <summary>
        /// The extent of the current request: set by GetNeeGadgets before any parsing, read by
        /// fc_OnVariableFound, and left set after the call returns.
        /// </summary>
        private ExtentInfo _extentInfo;
        private MovieMode _targetProjectType = MovieMode.AdvancedMode;

        /// <summary>
        /// Fixes which embedded map GetNeeGadgets reads; only ExpressMode and AdvancedMode select a
        /// stream.
        /// </summary>
        public ExtentsMapper(MovieMode projectType)
        {
            _targetProjectType = projectType;
        }

        /// <summary>
        /// Returns the evaluated gadget set for the first ExtentSet whose type matches and whose
        /// Extent carries the extent's name as templateName. Returns null when nothing matches or
        /// when parsing fails with one of the handled exception types.
        /// </summary>
        internal NeeGadgetSet GetNeeGadgets(ExtentInfo extentInfo)
        {
            if (extentInfo == null)
            {
                throw new ArgumentNullException("extentInfo");
            }

            // A missing or empty name returns null without opening the map.
            if (string.IsNullOrEmpty(extentInfo.Name))
            {
                return null;
            }
            
            _extentInfo = extentInfo;

            // The enum member's name, compared case-insensitively with each ExtentSet's type
            // attribute.
            string extentType = Convert.ToString(extentInfo.Type, CultureInfo.InvariantCulture);
            NeeGadgetSet ns = null;
            XmlTextReader xr = null;

            try
            {
                Stream extentsStream = null;

                // Any other mode leaves extentsStream null. The XmlTextReader constructor then
                // throws ArgumentNullException, and the ArgumentException handler turns that into
                // a null result.
                switch (_targetProjectType)
                {
                    case MovieMode.ExpressMode:
                        extentsStream = AppData.WlmmExpressExtentsStream;
                        break;
                    case MovieMode.AdvancedMode:
                        extentsStream = AppData.WlmmAdvanceExtentsStream;
                        break;
                }

                xr = new XmlTextReader(extentsStream);
                // DTD processing is prohibited and no resolver is set, so the map cannot pull in
                // external entities or documents.
                xr.DtdProcessing = DtdProcessing.Prohibit;
                xr.XmlResolver = null;
                // The root element must be WlmmExtentMap, in any letter case; otherwise ns stays
                // null and null is returned.
                if (xr.MoveToContent() == XmlNodeType.Element && string.Compare(xr.Name, "WlmmExtentMap", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (xr.ReadToDescendant("ExtentSet"))
                    {
                        // Stops at the first set that yields a template, so an earlier set wins
                        // over a later one that has the same templateName.
                        do
                        {
                            // A VideoRecord extent accepts every ExtentSet; any other type accepts
                            // only a set whose type attribute equals its enum name.
                            if (extentInfo.Type == ExtentType.VideoRecord
                                || 0 == string.Compare(extentType, xr.GetAttribute("type"), StringComparison.OrdinalIgnoreCase))
                            {
                                XmlReader xmlExtentSetReader = xr.ReadSubtree();
                                ns = BringItBack(extentInfo.Name, xmlExtentSetReader);
                                // Closing the subtree reader leaves xr on this ExtentSet's end
                                // tag, which ReadToNextSibling needs in order to move on to the
                                // next set.
                                if (xmlExtentSetReader != null)
                                    xmlExtentSetReader.Close();
                            }
                        }
                        while (ns == null && xr.ReadToNextSibling("ExtentSet"));
                    }
                }
                xr.Close();

                return ns;
            }
            catch (ArgumentException ae)
            {
                // Argument, XML, invalid-operation and null-reference failures are logged and
                // reported as null. These include an undefined formula variable, a zero aspect
                // ratio and a missing TextPosition.
                NVTrace.ExceptionOutput(ae);
                return null;
            }
            catch (XmlException xe)
            {
                NVTrace.ExceptionOutput(xe);
                return null;
            }
            catch (InvalidOperationException ioe)
            {
                NVTrace.ExceptionOutput(ioe);
                return null;
            }
            catch (NullReferenceException nre)
            {
                NVTrace.ExceptionOutput(nre);
                return null;
            }
            catch (Exception e)
            {
                // Anything else, such as a FormatException from an unparsable GUID, is logged and
                // rethrown wrapped in NVException.
                NVTrace.ExceptionOutput(e);
                throw new NVException(e.Message, e);
            }
            finally
            {
                // Also reached on the exception paths, where xr may still be open.
                if (xr != null)
                    xr.Close();
            }
        }

        /// <summary>
        /// Scans the Extent children of one ExtentSet for a case-insensitive templateName match.
        /// Only the first match is deserialized; returns null when there is none.
        /// </summary>
        private NeeGadgetSet BringItBack(string wlmmExtentName, XmlReader reader)
        {
            if (reader.ReadToDescendant("Extent"))
            {
                do
                {
                    if (0 == string.Compare(wlmmExtentName, reader.GetAttribute("templateName"), StringComparison.OrdinalIgnoreCase))
                    {
                        NeeGadgetSet ns = new NeeGadgetSet();
                        // Each match gets its own calculator, and the handler is attached only
                        // while ReadXml runs, so variable lookups in this parse go to _extentInfo.
                        Formulacalculator fc = new Formulacalculator();
                        fc.OnVariableFound += fc_OnVariableFound;

                        XmlReader xmlExtentReader = reader.ReadSubtree();
                        ns.ReadXml(fc, xmlExtentReader);
                        if (xmlExtentReader != null)
                            xmlExtentReader.Close();

                        fc.OnVariableFound -= fc_OnVariableFound;
                        return ns;
                    }
                }
                while (reader.ReadToNextSibling("Extent"));
            }

            return null;
        }

        private object fc_OnVariableFound(object sender, VariableFoundEventArgs e)
        {
            if (_extentInfo == null)
                throw new InvalidOperationException("The extentInfo couldn't found in this request.");

            switch (e.VariableName)
            {
                case "SourceLengthA":
                    return _extentInfo.CurrentSourceLength;
                case "SourceLengthB":
                    return _extentInfo.PreviousSourceLength;
                case "Duration":
                    return _extentInfo.ExtentDuration;
                case "PositionX":
                    // The position variables need TextPosition to be set; a null one raises
                    // NullReferenceException, which GetNeeGadgets turns into null.
                    return _extentInfo.TextPosition.X;
                case "PositionY":
                    return _extentInfo.TextPosition.Y;
                case "AspectRatio":
                    // A zero ratio throws, so GetNeeGadgets returns null for the whole extent.
                    if (_extentInfo.ProjectAspectRatio == 0)
                        throw new InvalidOperationException("Invalid ProjectAspectRatio value.");
                    return _extentInfo.ProjectAspectRatio;
                case "Opacity":
                    return _extentInfo.SourceOpacity;
                case "Audiolevel":
                    return _extentInfo.AudioLevel;
                case "Brightness":
                    // Takes the first float property named brightness, in any case. Without one
                    // the result is the int 0, which still converts to 0.0 in arithmetic.
                    foreach (BoundPropertyBase vp in _extentInfo.BoundPropertySet)
                    {
                        BoundPropertyFloat bf = vp as BoundPropertyFloat;
                        if (bf != null)
                        {
                            if (StringComparer.OrdinalIgnoreCase.Compare(vp.Name, "brightness") == 0)
                                return bf.Value;
                        }
                    }
                    return 0;
                // Computes 0.0185 times the Length of the string set's Value times 60 times the
                // size property. For example, size 0.5 and a Length of 3 give 0.0185 * 3 * 30 =
                // 1.665. A missing size or string property leaves its factor at 0, so the result
                // is 0.
                case "Text.Hight":
                    {
                        int captionHeight = 0;
                        double captionSize = 0;

                        foreach (BoundPropertyBase vp in _extentInfo.BoundPropertySet)
                        {
                            BoundPropertyFloat bf = vp as BoundPropertyFloat;
                            if (bf != null)
                            {
                                if (StringComparer.OrdinalIgnoreCase.Compare(vp.Name, "size") == 0)
                                {
                                    captionSize = bf.Value * 60d;
                                    break;
                                }
                            }
                        }


                        foreach (BoundPropertyBase vp in _extentInfo.BoundPropertySet)
                        {
                            BoundPropertyStringSet sl = vp as BoundPropertyStringSet;
                            if (sl != null)
                            {
                                if (StringComparer.OrdinalIgnoreCase.Compare(vp.Name, "string") == 0)
                                {
                                    captionHeight = sl.Value.Length;
                                    break;
                                }
                            }
                        }

                        return 0.0185 * (captionHeight) * captionSize;
                    }
                // B0 and B1 read the first and second bound property by position, so
                // BoundPropertySet must hold at least that many entries. A property that is
                // neither float nor integer yields null.
                case "B0":
                    BoundPropertyBase b0 = _extentInfo.BoundPropertySet[0];
                    return MetamorphoseValue(b0);
                case "B1":
                    BoundPropertyBase b1 = _extentInfo.BoundPropertySet[1];
                    return MetamorphoseValue(b1);
                // Center.0 to Center.3 read components of the float set at index 0, and Scale.0 to
                // Scale.3 read those at index 2. When that entry is not a float set, the result is
                // null.
                case "Center.0":
                    {
                        BoundPropertyFloatSet b0set = _extentInfo.BoundPropertySet[0] as BoundPropertyFloatSet;
                        if (b0set != null)
                        {
                            return b0set.Value[0].Value;
                        }
                        return null;
                    }
                case "Center.1":
                    {
                        BoundPropertyFloatSet b0set = _extentInfo.BoundPropertySet[0] as BoundPropertyFloatSet;
                        if (b0set != null)
                        {
                            return b0set.Value[1].Value;
                        }
                        return null;
                    }
                case "Center.2":
                    {
                        BoundPropertyFloatSet b0set = _extentInfo.BoundPropertySet[0] as BoundPropertyFloatSet;
                        if (b0set != null)
                        {
                            return b0set.Value[2].Value;
                        }
                        return null;
                    }
                case "Center.3":
                    {
                        BoundPropertyFloatSet b0set = _extentInfo.BoundPropertySet[0] as BoundPropertyFloatSet;
                        if (b0set != null)
                        {
                            return b0set.Value[3].Value;
                        }
                        return null;
                    }
                case "Scale.0":
                    {
                        BoundPropertyFloatSet b2set = _extentInfo.BoundPropertySet[2] as BoundPropertyFloatSet;
                        if (b2set != null)
                        {
                            return b2set.Value[0].Value;
                        }
                        return null;
                    }
                case "Scale.1":
                    {
                        BoundPropertyFloatSet b2set = _extentInfo.BoundPropertySet[2] as BoundPropertyFloatSet;
                        if (b2set != null)
                        {
                            return b2set.Value[1].Value;
                        }
                        return null;
                    }
                case "Scale.2":
                    {
                        BoundPropertyFloatSet b2set = _extentInfo.BoundPropertySet[2] as BoundPropertyFloatSet;
                        if (b2set != null)
                        {
                            return b2set.Value[2].Value;
                        }
                        return null;
                    }
                case "Scale.3":
                    {
                        BoundPropertyFloatSet b2set = _extentInfo.BoundPropertySet[2] as BoundPropertyFloatSet;
                        if (b2set != null)
                        {
                            return b2set.Value[3].Value;
                        }
                        return null;
                    }
                // Returns the named float property times 1e7, so 1.5 gives 15000000; null when no
                // float property has that name.
                case "AudioFadeInDuration":
                    {
                        foreach (BoundPropertyBase vp in _extentInfo.BoundPropertySet)
                        {
                            BoundPropertyFloat bf = vp as BoundPropertyFloat;
                            if (bf != null)
                            {
                                if (StringComparer.OrdinalIgnoreCase.Compare(vp.Name, "AudioFadeInDuration") == 0)
                                    return bf.Value * 1e7;
                            }
                        }
                    }
                    return null;
                case "AudioFadeOutDuration":
                    {
                        foreach (BoundPropertyBase vp in _extentInfo.BoundPropertySet)
                        {
                            BoundPropertyFloat bf = vp as BoundPropertyFloat;
                            if (bf != null)
                            {
                                if (StringComparer.OrdinalIgnoreCase.Compare(vp.Name, "AudioFadeOutDuration") == 0)
                                    return bf.Value * 1e7;
                            }
                        }
                    }
                    return null;
                // Any other name throws, and GetNeeGadgets turns that into a null result.
                default:
                    throw new InvalidOperationException(string.Format("The variable {0} havn't definded.", e.VariableName));
            }
        }

        /// <summary>
        /// Unboxes the value of a float or integer property; any other property kind gives null.
        /// </summary>
        private object MetamorphoseValue(BoundPropertyBase boundPropertyBase)
        {
            if (boundPropertyBase is BoundPropertyFloat)
                return (boundPropertyBase as BoundPropertyFloat).Value;
            if (boundPropertyBase is BoundPropertyInteger)
                return (boundPropertyBase as BoundPropertyInteger).Value;

            return null;
        }

        /// <summary>
        /// Evaluates template formulas. A string starting with $ is a call NAME(left, right); any
        /// other string is a literal or a %variable%. Operands are nested calls, %variables%
        /// resolved through OnVariableFound, or raw text.
        /// </summary>
        private class Formulacalculator : IContentCalculator
        {
            #region IFormulacalculator Members
            public event VariableFoundEventHandler OnVariableFound;

            public object GetResult(string expression)
            {
                return BreakIntoExpression(expression);
            }

            #endregion

            /// <summary>
            /// Splits one formula and evaluates it. For "$ADD(%Duration%, 2)", FindMethod sets ADD
            /// and returns "%Duration%, 2". GetLeftValue resolves Duration through the event and
            /// returns "2", GetRightValue stores "2", and DoCaculate returns the duration plus 2.
            /// An empty formula gives null.
            /// </summary>
            private object BreakIntoExpression(string expression)
            {
                if (string.IsNullOrEmpty(expression))
                    return null;

                FuzzyExpression ef = new FuzzyExpression();

                string content = FindMethod(expression, ef);
                content = GetLeftValue(content, ef);
                GetRightValue(content, ef);

                return DoCaculate(ef);
            }

            /// <summary>
            /// Applies fe.Method to the operands; VAL returns Left unchanged, keeping its type.
            /// </summary>
            private static object DoCaculate(FuzzyExpression fe)
            {
                double l1 = 0, l2 = 0;
                bool noUse = true;

                if (0 == string.Compare(fe.Method, "VAL", StringComparison.OrdinalIgnoreCase))
                {
                    return fe.Left;
                }

                // Both operands are converted to invariant-culture doubles, and a null operand
                // converts to 0. Text that is not a number, or an object such as an
                // ExtentPosition, sets noUse, which makes the arithmetic methods return null.
                try
                {
                    l1 = Convert.ToDouble(fe.Left, CultureInfo.InvariantCulture);
                    l2 = Convert.ToDouble(fe.Right, CultureInfo.InvariantCulture);
                    noUse = false;
                }
                catch (FormatException)
                {
                    noUse = true;
                }
                catch (InvalidCastException)
                {
                    noUse = true;
                }

                // Method names here match case-sensitively, unlike VAL, so $add(...) reaches the
                // default and throws.
                switch (fe.Method)
                {
                    case "MIN":
                        if (noUse)
                            return null;
                        return l1 < l2 ? l1 : l2;
                    case "MAX":
                        if (noUse)
                            return null;
                        return l1 > l2 ? l1 : l2;
                    case "DIV":
                        if (noUse)
                            return null;
                        return l1 / l2;
                    case "SUB":
                        if (noUse)
                            return null;
                        return l1 - l2;
                    case "ADD":
                        if (noUse)
                            return null;
                        return l1 + l2;
                    case "MUL":
                        if (noUse)
                            return null;
                        return l1 * l2;
                    case "POS":
                        if (noUse)
                            return null;
                        // Each coordinate is narrowed to float before being stored as a double.
                        return new ExtentPosition((float)l1, (float)l2);
                    case "TST":
                        if (noUse)
                            return null;
                        // Returns the first operand unless it is zero: $TST(0, 5) gives 5 and
                        // $TST(3, 5) gives 3.
                        if (l1 != 0)
                            return l1;
                        return l2;
                    // Does not depend on noUse, because its operands are a GUID string and a
                    // sub-id. It looks up the matching effect in the Mask Crossfade transition
                    // file and returns the local path of that effect's first property content,
                    // resolved against the file's folder, or null when nothing matches.
                    case "MSK":
                        {
                            CustomEffects ce = new CustomEffects();
                            EffectGroup cc = ce.ReadEffectsFrom(Path.Combine(AppData.EffectsConfigFolder, @"Transitions\Mask Crossfade\Mask Crossfade.xml"));
                            if (cc != null)
                            {
                                CustomEffect filteredEffect = null;
                                foreach (CustomEffect vf in cc.CustomEffects)
                                {
                                    // Left must be a string holding a GUID; Right is compared with
                                    // SubId as an int.
                                    if (object.Equals(vf.Guid, new Guid(fe.Left as string)) && Convert.ToInt32(vf.SubId) == Convert.ToInt32(fe.Right))
                                    {
                                        filteredEffect = vf;
                                        break;
                                    }
                                }
                                if (filteredEffect != null)
                                {
                                    string srcPath = Path.GetDirectoryName(cc.SourceUri);
                                    return (new Uri(Path.Combine(srcPath, filteredEffect.Properties[0].Content))).LocalPath;
                                }
                            }
                        }
                        break;
                    case "LOG":
                        // LOG and BRT skip the noUse check and use l1 and l2 as they stand after
                        // conversion.
                        return Math.Log(l1, l2);
                    case "BRT":
                        {
                            // Maps 100 times log10 of l1 to a brightness Guid. For example, 0.5
                            // gives about -30 (very dark), 0.8 about -9.7 (dark), exactly 1 gives
                            // 0 and Guid.Empty, 1.2 about 7.9 (light), and 2 about 30 (very
                            // light).
                            double l = Math.Log(l1, 10) * 100;
                            if (l <= -20)
                            {
                                return GuidDefinition.BrightnessVeryDark;
                            }
                            else if (l < 0)
                            {
                                return GuidDefinition.BrightnessDark;
                            }
                            else if (l == 0)
                            {
                                return Guid.Empty;
                            }
                            else if (l < 20)
                            {
                                return GuidDefinition.BrightnessLight;
                            }
                            else
                            {
                                return GuidDefinition.BrightnessVeryLight;
                            }
                        }
                    default:
                        // An unknown method throws, which GetNeeGadgets reports as null.
                        throw new InvalidOperationException(fe.Method);
                }
                // Reached only when MSK finds no matching effect.
                return null;
            }

            /// <summary>
            /// Reads what follows the left operand. A nested call evaluates the first call in it, a
            /// %name% is looked up, and anything else, commas included, is stored as raw text.
            /// Empty content leaves Right null, which converts to 0.
            /// </summary>
            private void GetRightValue(string content, FuzzyExpression fe)
            {
                if (string.IsNullOrEmpty(content))
                    return;

                if (content[0] == '$')
                {
                    fe.Right = BreakIntoExpression(content);
                }
                else if (content[0] == '%')
                {
                    int e = content.IndexOf('%', 1);
                    // The name runs up to the next %. With no handler attached, Right stays null.
                    if (OnVariableFound != null)
                        fe.Right = OnVariableFound(this, new VariableFoundEventArgs(content.Substring(1, e - 1)));
                }
                else
                {
                    fe.Right = content;
                }
            }

            /// <summary>
            /// Parses the first operand into fe.Left and returns the text after it, with leading
            /// commas and spaces skipped. Returns null when a literal has no comma.
            /// </summary>
            private string GetLeftValue(string content, FuzzyExpression fe)
            {
                if (string.IsNullOrEmpty(content))
                    return null;

                int offset;

                if (content[0] == '$')
                {
                    // The nested call is evaluated from the whole content, but FindMethod stops at
                    // its matching parenthesis. The trailing right operand is therefore ignored
                    // there and returned below instead.
                    fe.Left = BreakIntoExpression(content);

                    offset = GetMatchedParenthesis(content, content.IndexOf('(')) + 1;
                    for (; offset < content.Length && (content[offset] == ' ' || content[offset] == ','); offset++) ;
                    return content.Substring(offset);
                }
                else if (content[0] == '%')
                {
                    int postion = content.IndexOf('%', 1);
                    if (OnVariableFound != null)
                        fe.Left = OnVariableFound(this, new VariableFoundEventArgs(content.Substring(1, postion - 1)));

                    offset = postion + 1;
                    for (; offset < content.Length && (content[offset] == ' ' || content[offset] == ','); offset++) ;
                    return content.Substring(offset);
                }
                else
                {
                    // A literal runs up to the first comma: "4, 8" stores "4" and returns "8".
                    // With no comma, the whole text is the operand.
                    int postion = content.IndexOf(',');
                    if (postion < 0)
                    {
                        fe.Left = content;
                        return null;
                    }
                    fe.Left = content.Substring(0, postion);

                    offset = postion;
                    for (; offset < content.Length && (content[offset] == ' ' || content[offset] == ','); offset++) ;
                    return content.Substring(offset);
                }
            }

            /// <summary>
            /// For $NAME(...), sets Method to NAME and returns the text inside the matching
            /// parentheses. For anything else, sets VAL and returns the text unchanged.
            /// </summary>
            private static string FindMethod(string expression, FuzzyExpression fuzzyExpression)
            {
                string content = string.Empty;

                if (expression[0] == '$')
                {
                    int p = expression.IndexOf('(');
                    fuzzyExpression.Method = expression.Substring(1, p - 1);
                    content = GetContent(expression, p);
                }
                else
                {
                    fuzzyExpression.Method = "VAL";
                    return expression;
                }
                return content;
            }

            private static string GetContent(string expression, int p)
            {
                // For example, "$ADD($MUL(a,b),c)" with p = 4 matches at 16 and yields
                // "$MUL(a,b),c". An unmatched parenthesis yields empty content.
                int matchedL = GetMatchedParenthesis(expression, p);
                if (matchedL > 0)
                {
                    return expression.Substring(p + 1, matchedL - p - 1);
                }
                else
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Returns the index of the ')' that closes the '(' at startParenthesis, tracking depth
            /// in lc, or 0 when it never closes. In the example above, depth goes 1, 2, back to 1
            /// at index 13, and index 16 closes it. The array records the position of each open
            /// parenthesis, up to 512 deep.
            /// </summary>
            private static int GetMatchedParenthesis(string expression, int startParenthesis)
            {
                const int mAXPARENTHESISCOUNT = 512;
                int[] LPostion = new int[mAXPARENTHESISCOUNT];
                int lc = 0;
                int length = expression.Length;

                for (int i = startParenthesis; i < length; i++)
                {
                    if (expression[i] == '(')
                    {
                        LPostion[lc++] = i;
                    }
                    else if (expression[i] == ')')
                    {
                        if (lc == 1)
                            return i;
                        lc--;
                    }
                }

                return 0;
            }

            /// <summary>
            /// One parsed call: the method name and two operand values, which may be strings, boxed
            /// numbers or nested results.
            /// </summary>
            private sealed class FuzzyExpression
            {
                public string Method { get; set; }
                public object Left { get; set; }
                public object Right { get; set; }
            }
        }
    }
}
