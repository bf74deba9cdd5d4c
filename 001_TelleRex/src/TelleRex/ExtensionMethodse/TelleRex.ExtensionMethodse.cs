using Autodesk.Civil.DatabaseServices;

namespace TelleRex.ExtensionMethodse
{
    public static class PartDataFieldExtensions
    {
        #region MELMEVEX 2.2
        /// <summary>
        /// Qualifies a deemed valid attempted double value against the specified part data field object.
        /// </summary>
        public static bool? QualifyPartDataRecordFieldListValue(this PartDataField prtDataField, double valueAttempt)
        {
            // Returns null when the field is not list-based, so callers can tell "not applicable"
            // apart from "rejected".
            if (prtDataField.IsFromList)
            {
                if (!prtDataField.ValueList.IsValidValue(valueAttempt))
                    return false;
                return true;
            }
            return null;
        }
        /// <summary>
        /// Qualifies a deemed valid attempted double value against the specified part data field object.
        /// </summary>
        public static bool? QualifyPartDataRecordFieldRangeValue(this PartDataField prtDataField, double valueAttempt)
        {
            // Returns null when the field is not range-based, so callers can tell "not applicable"
            // apart from "rejected".
            if (prtDataField.IsFromRange)
            {
                if (!prtDataField.ValueRange.IsValidValue(valueAttempt))
                    return false;
                return true;
            }
            return null;
        }
        #endregion
    }

}
