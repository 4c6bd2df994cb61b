/*
 * Ranks data as low, normal or high, numbered 0 to 2.
 */
namespace MELVOLIN.Welraren.Controls
{
    public enum DataLevel
    {
        Low = 0,
        Normal = 1,
        High = 2
    }
}
