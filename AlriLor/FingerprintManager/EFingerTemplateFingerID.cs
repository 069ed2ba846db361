namespace AlriLor.FingerprintManager
{
    /// <summary>
    ///     Defines positional values for a template
    ///     representing a single finger.
    ///
    ///     When there is no information about the positional
    ///     ID the EFingerTemplateFingerID.NOT_DEFINED field
    ///     is used.
    /// </summary>
    public enum EFingerTemplateFingerID
    {
        /// <summary>
        /// Zero is the enum default, so an unset field reads as NOT_DEFINED.
        /// </summary>
        NOT_DEFINED         = 0,
        /// <summary>
        /// Right hand uses 1-5 and left hand 6-10, thumb first; left minus 5 gives the same right
        /// finger (9-5=4).
        /// </summary>
        RIGHT_THUMB         = 1,
        RIGHT_INDEX_FINGER  = 2,
        RIGHT_MIDDLE_FINGER = 3,
        RIGHT_RING_FINGER   = 4,
        RIGHT_LITTLE_FINGER = 5,
        LEFT_THUMB          = 6,
        LEFT_INDEX_FINGER   = 7,
        LEFT_MIDDLE_FINGER  = 8,
        LEFT_RING_FINGER    = 9,
        LEFT_LITTLE_FINGER  = 10,
    }
}
