/*
 * Holds a frame structure as a signed int where only the sign matters to the checks: positive is
 * interlaced, zero is progressive and negative is unknown. It converts to and from the
 * AssetsManager.FrameStruct enum and produces fixed display names. Equality compares the raw
 * integer, so two instances can report the same structure and still compare unequal.
 */
namespace SelleVan.Utilities
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This class encapsulates frame structure: progressive or interlaced.
    /// </summary>
    public class VMDFrameStruct
    {
        /************************************************************************/
        // Data members
        /************************************************************************/

        /// <summary>1 for an interlaced field,  0 for a progressive frame, -1 undefined or unknown</summary>
        private int _value;

        /************************************************************************/
        // Properties
        /************************************************************************/

        /// <summary>Is this an interlaced field?</summary>
        public bool IsInterlaced
        {
            // Any positive value counts, so FromInt(2) is interlaced too.
            get { return _value > 0; }
        }

        /// <summary>Is this a progressive frame?</summary>
        public bool IsProgressive
        {
            get { return _value == 0; }
        }

        /// <summary>Is this an unknown or undefined field or frame?</summary>
        public bool IsUnkonwn
        {
            // Any negative value counts as unknown, not only -1.
            get { return _value < 0; }
        }

        /// <summary>Display-only string representation</summary>
        public string DisplayString
        {
            get { return ToString(); }
        }

        /************************************************************************/
        // Constructions & Destruction
        /************************************************************************/

        /// <summary>Private constructor, use the factory methods</summary>
        private VMDFrameStruct()
        {
        }

        /// <summary>Factory method: Create a new VMDFrameStruct with value 0, 1 or -1.</summary>
        public static VMDFrameStruct FromInt(int value)
        {
				// There is no range check. Values other than 0, 1 and -1 are stored as given and
				// classified by their sign.
				VMDFrameStruct retVal = new VMDFrameStruct();
				retVal._value = value;
				return retVal;
        }

        /// <summary>
        /// Factory method: Create a new VMDFrameStruct FromFrameStruct,
        /// because existing code relies on the FrameStruct type.
        /// </summary>
        public static VMDFrameStruct FromFrameStruct(SelleVan.AssetsManager.FrameStruct frameStruct)
        {
            // Unknown and any other enum value keep -1.
            int theValue = -1;

            switch (frameStruct)
            {
                case SelleVan.AssetsManager.FrameStruct.Progressive:
                    theValue = 0;
                    break;

                case SelleVan.AssetsManager.FrameStruct.Interlaced:
                    theValue = 1;
                    break;

                case SelleVan.AssetsManager.FrameStruct.Unknown:
                default:
                    break;
            }

            return FromInt(theValue);
        }

        /// <summary>The valid frame struct list</summary>
        public static List<VMDFrameStruct> ValidList
        {
            // Includes -1, so Unknown is one of the offered choices. The order is progressive,
            // interlaced, unknown.
            get { return new List<VMDFrameStruct> { FromInt(0), FromInt(1), FromInt(-1) }; }
        }

        /// <summary>
        /// Convert a VMDFrameStruct back into a SelleVan.AssetsManager.FrameStruct,
        /// because of the interaction with existing code.
        /// </summary>
        public SelleVan.AssetsManager.FrameStruct ToFrameStruct()
        {
            // Works by sign, so FromInt(5).ToFrameStruct() gives Interlaced. Every value made by
            // FromFrameStruct maps back to the enum member it came from, or to Unknown for
            // unlisted members.
            if (IsInterlaced)
                return SelleVan.AssetsManager.FrameStruct.Interlaced;
            else if (IsProgressive)
                return SelleVan.AssetsManager.FrameStruct.Progressive;
            else
                return SelleVan.AssetsManager.FrameStruct.Unknown;
        }

        /************************************************************************/
        // Operator Overloads
        /************************************************************************/

        /// <summary>Convert VMDFrameStruct into a string, presentation purposes only</summary>
        public override string ToString()
        {
            // Uses the same sign rules as ToFrameStruct, so the text always matches the enum
            // member that ToFrameStruct returns.
            if (IsInterlaced)
                return "Interlaced";
            else if (IsProgressive)
                return "Progressive";
            else
                return "Unknown";
        }

        #region Operators ==, != , >, and <
        public static bool operator ==(VMDFrameStruct lhs, VMDFrameStruct rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null))
                return false;

            // Compares the raw value: FromInt(1) and FromInt(5) are both interlaced but are not
            // ==.
            return lhs._value == rhs._value;
        }

        public static bool operator !=(VMDFrameStruct lhs, VMDFrameStruct rhs)
        {
            return !(lhs == rhs);
        }
        #endregion
    }
}
