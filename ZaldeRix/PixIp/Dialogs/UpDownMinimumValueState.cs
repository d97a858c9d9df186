/*
 * Internal lower-bound choices: negatives allowed, negatives barred, or only values above zero.
 */
namespace ZaldeRix.PixIp.Dialogs {
    internal enum UpDownMinimumValueState { NegativeAllowed, NegativeNotAllowed, GreaterThanZero }
}
