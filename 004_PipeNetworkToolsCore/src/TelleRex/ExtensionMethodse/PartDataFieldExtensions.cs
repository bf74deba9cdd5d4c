using Autodesk.Civil.DatabaseServices;

#nullable enable
namespace TelleRex.ExtensionMethodse
{
    /// <summary>
    /// Extension methods for <see cref="PartDataField"/>
    /// </summary>
    public static class PartDataFieldExtensions
    {
        /// <summary>
        /// Checks if a given value qualifiers a field's list values
        /// </summary>
        /// <param name="prtDataField">The <see cref="PartDataField"/> to check against</param>
        /// <param name="valueAttempt">The value to attempt for the <see cref="PartDataField"/></param>
        public static bool? QualifyPartDataRecordFieldListValue(this PartDataField prtDataField, double valueAttempt)
        {
            // Returns null when the field takes no list of values, so a caller can tell "not
            // applicable" apart from "invalid".
            if (prtDataField.IsFromList)
            {
                if (prtDataField.ValueList.IsValidValue(valueAttempt))
                    return true;
                else
                    return false;
            }
            else return null;
        }

        /// <summary>
        /// Checks if a given value qualifiers a field's range values
        /// </summary>
        /// <param name="prtDataField">The <see cref="PartDataField"/> to check against</param>
        /// <param name="valueAttempt">The value to attempt for the <see cref="PartDataField"/></param>
        public static bool? QualifyPartDataRecordFieldRangeValue(this PartDataField prtDataField, double valueAttempt)
        {
            // Returns null when the field takes no range, so that case stays separate from false.
            if (prtDataField.IsFromRange)
            {
                if (prtDataField.ValueRange.IsValidValue(valueAttempt))
                    return true;
                else
                    return false;
            }
            else return null;
        }
    }
}
