/*
 * Easing curves that map a progress value, meant to lie in 0..1, to an eased value that is 0 at 0
 * and 1 at 1. They use either sine shapes or the ratio x^n / (x^n + (1-x)^n).
 */
using UnityEngine;


public static class MathfHelper
{
    public static float SineEaseInOut(float x)
    {
        return Mathf.Sin(x * Mathf.PI - Mathf.PI / 2) / 2 + .5f;
    }

    public static float SineEaseOut(float x)
    {
        return Mathf.Sin(x * Mathf.PI / 2);
    }

    public static float SineEaseIn(float x)
    {
        return 1 - Mathf.Sin(x * Mathf.PI / 2 + Mathf.PI / 2);
    }

    public static float SquareEaseInOut(float x)
    {
        return x * x / (x * x + (1 - x) * (1 - x));
    }

    public static float SquareEaseIn(float x)
    {
        // Uses the first half of the in-out curve, scaled up by two: x=1 gives
        // SquareEaseInOut(0.5)*2 = 0.5*2 = 1.
        return SquareEaseInOut(x / 2) * 2;
    }

    public static float SquareEaseOut(float x)
    {
        // Uses the second half of the in-out curve: x=0 gives SquareEaseInOut(0.5)*2-1 = 0, and
        // x=1 gives 1*2-1 = 1.
        return SquareEaseInOut((x + 1) / 2) * 2 - 1;
    }

    public static float FourthEaseInOut(float x)
    {
        return x * x * x * x / (x * x * x * x + (1 - x) * (1 - x) * (1 - x) * (1 - x));
    }

    public static float FourthEaseIn(float x)
    {
        return FourthEaseInOut(x / 2) * 2;
    }

    public static float FourthEaseOut(float x)
    {
        return FourthEaseInOut((x + 1) / 2) * 2 - 1;
    }

    public static float CubicEaseInOut(float x)
    {
        return x * x * x / (x * x * x + (1 - x) * (1 - x) * (1 - x));
    }
}
