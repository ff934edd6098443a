/*
 * Names the standard value converters. The sources are bool, string, count and null. Each maps to
 * visibility in two forms, and to bool for all sources except bool, with an inverted variant of
 * each.
 */
namespace NorteNor.Toolkit.Wpf
{
    /// <summary>
    /// Standard value converters.
    /// </summary>
    public enum ConverterType
    {
        /// <summary>
        /// Only the first value is fixed at 0, so inserting or reordering members shifts the
        /// numbers of all later members.
        /// </summary>
        BoolInvert = 0,
        BoolToVisibility,
        BoolToVisibilityInvert,
        BoolToHiddenVisibility,
        BoolToHiddenVisibilityInvert,

        StringToBool,
        StringToBoolInvert,
        StringToVisibility,
        StringToVisibilityInvert,
        StringToHiddenVisibility,
        StringToHiddenVisibilityInvert,

        CountToBool,
        CountToBoolInvert,
        CountToVisibility,
        CountToVisibilityInvert,
        CountToHiddenVisibility,
        CountToHiddenVisibilityInvert,

        NullToBool,
        NullToBoolInvert,
        NullToVisibility,
        NullToVisibilityInvert,
        NullToHiddenVisibility,
        NullToHiddenVisibilityInvert
    }
}
