/*
 * Names seven version identifiers, numbered 0 to 6 in declaration order.
 */
namespace FMRegisterUtility
{
    internal enum FmVersionId
    {
        Version53,
        Version54,
        Version55,
        /// <summary>
        /// Placed between Version55 and Version56, so it takes value 3.
        /// </summary>
        CPSVersion13,
        Version56,
        Version561,
        Version562
    }
}
