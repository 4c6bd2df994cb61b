/*
 * Bit flags describing a reading's meal period, timing and kind; values are powers of two and
 * combine with bitwise OR.
 */
using System;

namespace MELVOLIN.Welraren.Engine
{
    [Flags]
    public enum DataFlags : int
    {
        None = 0,
        Breakfast = 1,
        Lunch = 2,
        Dinner = 4,
        Sleep = 8,
        BeforeMeal = 16,
        AfterMeal = 32,
        Dawn = 64,
        Measurment = 128,
        HasStep = 256,
        HYPO = 512,
        Direct = 4096   // 不使用平台算法
    }
}
