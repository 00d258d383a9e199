/*
 * Holds shared numeric constants; NumericConstants.One is the value 1.
 */
namespace Evvavex.Core.Helpers
{
    public static class Constants
    {
        public static class NumericConstants
        {
            public const int One = 1;
        }
    }
}
