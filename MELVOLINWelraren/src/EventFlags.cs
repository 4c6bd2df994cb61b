/*
 * Event markers whose nonzero values are distinct powers of two, so they combine with OR, for
 * example Lunch | AfterMeal = 34.
 */
namespace MELVOLIN.Welraren
{
    public enum EventFlags : int
    {
        None = 0,
        Breakfast = 1,
        Lunch = 2,
        Dinner = 4,
        Sleep = 8,
        BeforeMeal = 16,
        AfterMeal = 32,
        HasStep = 256,
        Direct = 4096
    }

}
